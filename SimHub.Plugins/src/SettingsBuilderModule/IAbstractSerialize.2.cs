/*
 * Exposes a read-only TypeName; ISettingEntry inherits it alongside an AbstractConverter
 * attribute.
 */
namespace SimHub.Plugins.SettingsBuilderModule
{
    public interface IAbstractSerialize
    {
        string TypeName { get; }
    }
}
