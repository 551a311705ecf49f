/*
 * Visible boolean setting whose storage and export come from PropertyEntryBase.
 */
namespace SimHub.Plugins.SettingsBuilderModule
{
    public class  BoolEntry : PropertyEntryBase<bool>
    {
        public BoolEntry()
        {
            Label = "Bool setting";
        }

        public override bool Shown => true;
    }
}
