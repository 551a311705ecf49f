/*
 * Returns the external settings store for a dashboard code and context id; IBitmapDisplayDevice
 * declares the same signature.
 */
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public interface IDashboardSettingsSource
    {
        ExternalSettingsValuesStoreSettings GetDashSettingsStore(string dashCode, string contextId);
    }
}
