/*
 * Hosts a XAML-defined preview of a GraphicalDashItem, passed in through the Item dependency
 * property. Beyond InitializeComponent it holds no logic, and the markup does all the binding and
 * drawing.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour DashboardComboboxItemPreviewOld.xaml
    /// </summary>
    public partial class DashboardComboboxItemPreviewOld : UserControl
    {
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(GraphicalDashItem), typeof(DashboardComboboxItemPreviewOld), new PropertyMetadata(null));

        public GraphicalDashItem Item
        {
            get { return (GraphicalDashItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        public DashboardComboboxItemPreviewOld()
        {
            InitializeComponent();
        }
    }
}
