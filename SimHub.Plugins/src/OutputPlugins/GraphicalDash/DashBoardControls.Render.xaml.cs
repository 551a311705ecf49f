/*
 * Hosts a rendered dashboard screen in WPF. DashHostRendering exposes the screen to show as a
 * bindable dependency property and swallows bring-into-view requests.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class DashHostBase : UserControl
    {
        public DashHostBase()
        {
        }
    }

    public partial class DashHostRendering : DashHostBase
    {
        public Screen ShownScreen
        {
            get { return (Screen)GetValue(ShownScreenProperty); }
            set { SetValue(ShownScreenProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default value is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty ShownScreenProperty =
            DependencyProperty.Register("ShownScreen", typeof(Screen), typeof(DashHostRendering));

        public DashHostRendering()
        {
            InitializeComponent();
        }

        private void dashHost_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // This is a dirty way to prevent the scroll bar to be shown.
            e.Handled = true;
        }
    }
}
