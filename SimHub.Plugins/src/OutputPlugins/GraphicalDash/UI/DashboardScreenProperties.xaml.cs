/*
 * A view for a single Screen, which is held in a dependency property so XAML bindings refresh when
 * another screen is assigned.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DashboardScreenProperties : UserControl
    {
        public static readonly DependencyProperty ScreenProperty = DependencyProperty.Register(nameof(Screen), typeof(Screen), typeof(DashboardScreenProperties));

        public DashboardScreenProperties()
        {
            InitializeComponent();
        }

        public Screen Screen
        {
            get { return (Screen)GetValue(ScreenProperty); }
            set { SetValue(ScreenProperty, value); }
        }
    }
}
