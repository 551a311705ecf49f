/*
 * Code-behind whose two handlers only republish the routed event through RemoveClicked and
 * RestoreDefaults, with the control as sender. This leaves the owner to decide what removing or
 * restoring means.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for UDPRedirect.xaml
    /// </summary>
    public partial class UDPRedirect : UserControl
    {
        public event EventHandler<RoutedEventArgs> RemoveClicked;
        public event EventHandler<RoutedEventArgs> RestoreDefaults;

		public UDPRedirect()
        {
            InitializeComponent();
        }

        private void restoredefaultsforward(object sender, RoutedEventArgs e)
        {
            RestoreDefaults?.Invoke(this, e);
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber, the click is ignored.
            if (RemoveClicked != null)
            {
                RemoveClicked(this, e);
            }
        }
    }
}
