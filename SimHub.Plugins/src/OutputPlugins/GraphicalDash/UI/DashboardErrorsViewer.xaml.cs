/*
 * A view bound to a DashboardDebugManager, which is held in a dependency property so XAML bindings
 * refresh whenever a different manager is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DashboardErrorsViewer : UserControl
    {
        public static readonly DependencyProperty DashboardDebugManagerProperty = DependencyProperty.Register(nameof(DashboardDebugManager), typeof(DashboardDebugManager), typeof(DashboardErrorsViewer));

        public DashboardErrorsViewer()
        {
            InitializeComponent();
        }

        public DashboardDebugManager DashboardDebugManager
        {
            get { return (DashboardDebugManager)GetValue(DashboardDebugManagerProperty); }
            set { SetValue(DashboardDebugManagerProperty, value); }
        }
    }
}
