using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// The edited dashboard's own settings (its DataContext is the EditorModel): size, overlay, messaging.
    /// </summary>
    public partial class DashboardProperties : SHDialogContentBase
    {
        public DashboardProperties()
        {
            InitializeComponent();
            ShowOk = true;
        }

        public override string Title => "Dashboard properties";
    }
}
