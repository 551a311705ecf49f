/*
 * Visible string setting whose storage and export come from PropertyEntryBase.
 */
namespace SimHub.Plugins.SettingsBuilderModule
{
    public class TextEntry : PropertyEntryBase<string>
    {
        public TextEntry()
        {
            Label = "Text";
        }

        public override bool Shown => true;
    }
}
