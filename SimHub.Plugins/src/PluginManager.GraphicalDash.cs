using System;

namespace SimHub.Plugins
{
    public partial class PluginManager
    {
        /// <summary>
        /// Raised when the list of installed dashboards changed, so the dashboard pickers reload it.
        /// </summary>
        public event EventHandler DashboardListUpdated;

        /// <summary>
        /// Called by the dashboard plugin after it has (re)loaded its dashboard list.
        /// </summary>
        public void TriggerDashboardListUpdated()
        {
            DashboardListUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
