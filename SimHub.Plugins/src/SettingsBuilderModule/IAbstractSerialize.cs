/*
 * Exposes a read-only TypeName; ISettingEntry inherits it.
 */
namespace SimHub.Plugins.SettingsBuilderModule
{
    public interface IAbstractSerialize
    {
        string TypeName
        {
            get;
        }
    }
}
