namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// The editor's design surface: draws the shown screen of the edited dashboard (its DataContext,
    /// an EditorModel) at the dashboard's size, and follows screen changes.
    /// </summary>
    public partial class DashHost : DashHostBase
    {
        private Dashboard dashboard;

        public DashHost()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => Attach((DataContext as EditorModel)?.Dashboard);
        }

        private void Attach(Dashboard value)
        {
            if (dashboard != null)
                dashboard.ScreenChanged -= Dashboard_ScreenChanged;
            dashboard = value;
            if (dashboard != null)
            {
                dashboard.ScreenChanged += Dashboard_ScreenChanged;
                Width = dashboard.BaseWidth;
                Height = dashboard.BaseHeight;
            }
            dhc.Screen = dashboard?.SelectedScreen;
        }

        private void Dashboard_ScreenChanged(object sender, Dashboard.ScreenEventArgs e)
        {
            dhc.Screen = dashboard.SelectedScreen;
        }
    }
}
