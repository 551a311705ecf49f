/*
 * User control that forwards its primary and import button clicks as its own Click and ImportClick
 * events, passing on the original sender and arguments. With no subscriber, a click does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.UI
{
    /// <summary>
    /// Logique d'interaction pour NoDevices.xaml
    /// </summary>
    public partial class NoDevices : UserControl
    {
        public NoDevices()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler Click;
        public event RoutedEventHandler ImportClick;

        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            Click?.Invoke(sender, e);
        }

        private void SHButtonImport_Click(object sender, RoutedEventArgs e)
        {
            ImportClick?.Invoke(sender, e);
        }
    }
}
