/*
 * Connected web dash client: exposes connection state, user agent, IP and current dashboard;
 * accepts load, reload, dash action and forced disconnect commands; and carries settable display
 * switches such as forced landscape, Y flip, full-screen button and on-dash messaging.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DeviceDashWeb
{
    public interface IConnectedWebDashDevice
    {
        bool IsConnected { get; }

        GraphicalDashItem CurrentDashboard { get; }

        void LoadDashboard(GraphicalDashItem dashItem);

        bool ForceLandscape { get; set; }

        bool DisableFullScreenButton { get; set; }

        void TriggerAction(DashActions e);

        bool FlipY { get; set; }

        string UserAgent { get; }

        string IP { get;  }

        bool EnableOnDashMessaging { get; set; }

        void ForceDisconnect();

        void ReloadDashboard();
    }
}
