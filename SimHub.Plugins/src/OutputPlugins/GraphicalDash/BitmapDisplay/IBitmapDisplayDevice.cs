/*
 * Extends IDeviceInstance for a bitmap display device: choosing, reading and reloading its
 * dashboard, triggering actions, brightness with a maximum, rotation, info messages, and
 * per-dashboard settings stores.
 */
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    public interface IBitmapDisplayDevice : IDeviceInstance
    {
        void SetInformationMessage(string message);
        void SetDashboard(string dashboardCode);
        string GetDashboard();
        void TriggerAction(DashActions action);
        void ReloadDashboard(string fileName);
        void ReloadDashboardFromName(string dashboardCode);
        int GetBrightness();
        void SetBrightness(int brightness);
        int GetMaxBrightness();
        void SetRotation(ScreenRotation screenRotation);
        ExternalSettingsValuesStoreSettings GetDashSettingsStore(string dashCode, string contextId);
        /// <summary>
        /// The new modifier hides IDeviceInstance.RootInstance, so which member runs depends on the
        /// static type of the reference; an implementation may provide the two separately.
        /// </summary>
        new DeviceInstance RootInstance { get; }
    }
}
