/*
 * A setting container that also holds child settings, a child prefix and an external values store.
 */
namespace SimHub.Plugins.SettingsBuilderModule
{
    public interface ISettingCollection : ISettingContainer
    {
        SettingsCollection Settings { get; }

        string ChildSettingsPrefix { get; }
        ExternalSettingsValuesStoreSettings ExternalSettingsValuesStore { get; }
    }
}
