/*
 * Bitmap display device built on IDeviceInstance: it sets or reads the current dashboard by code,
 * reloads it from a file or a name, forwards dash actions and information messages, and sets
 * rotation. Brightness is an int, with GetMaxBrightness reporting the maximum.
 */
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    public interface IBitmapDisplayDevice: IDeviceInstance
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
        DeviceInstance RootInstance { get; }
    }
}
