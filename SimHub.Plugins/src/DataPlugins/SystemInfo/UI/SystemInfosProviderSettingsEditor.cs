/*
 * Code-behind for the provider settings editor: one button toggles the media settings panel
 * between visible and collapsed, and another button collapses it unconditionally.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.SystemInfo.UI
{
    public partial class SystemInfosProviderSettingsEditor : UserControl
    {
        public SystemInfosProviderSettingsEditor()
        {
            InitializeComponent();
        }

        private void ConfigureMedia_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            mediasettingspanel.Visibility = mediasettingspanel.Visibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mediasettingspanel.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
