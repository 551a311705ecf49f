namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public partial class Dashboard
    {
        private DashboardDebugManager dashboardDebugManager;

        /// <summary>
        /// Runs the edited dashboard in a window (Dash studio's Run); kept in the file for the run
        /// window's position and the dashboard's settings values.
        /// </summary>
        public DashboardDebugManager DashboardDebugManager
        {
            get
            {
                dashboardDebugManager ??= new DashboardDebugManager();
                dashboardDebugManager.Editor ??= Editor;
                return dashboardDebugManager;
            }
            set => dashboardDebugManager = value;
        }
    }
}
