/*
 * A connected web dashboard device: it reports its connection, user agent, IP and current
 * dashboard; it can load or reload a dashboard, trigger actions, and be made to disconnect. Four
 * settable flags change how it shows the dashboard: ForceLandscape, DisableFullScreenButton,
 * EnableOnDashMessaging and FlipY.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DeviceDashWeb
{
    public interface IConnectedWebDashDevice
    {
        bool IsConnected { get; }
        void LoadDashboard(GraphicalDashItem dashItem);

        void TriggerAction(DashActions e);

        string UserAgent { get; }

        string IP { get; }

        GraphicalDashItem CurrentDashboard { get; }

        bool ForceLandscape { get; set; }

        bool DisableFullScreenButton { get; set; }

        bool EnableOnDashMessaging { get; set; }

        bool FlipY { get; set; }

        void ForceDisconnect();

        void ReloadDashboard();
    }
}
