/*
 * Code-behind for a list of output channels that lets the user enable, collapse, forget or
 * transfer a channel, open advanced options, add devices and show the list in a separate window.
 * The control's own DataContext is used as an IOutputManager, while each clicked button's
 * DataContext is the ChannelSettingsBase it acts on. A detached copy opened in a new window is
 * kept in ExternalControl, so DataContext changes reach it until that window closes.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Common
{
    /// <summary>
    /// Logique d'interaction pour OutputList.xaml
    /// </summary>
    public partial class OutputList : UserControl
    {
        /// <summary>
        /// Set only while a detached window opened from this control is open, and cleared again
        /// when it closes.
        /// </summary>
        public OutputList ExternalControl { get; private set; }

        public OutputList()
        {
            InitializeComponent();
            // Subscribed here so a later DataContext change can be forwarded to the detached copy.
            this.DataContextChanged += OutputList_DataContextChanged;
        }

        private void OutputList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ExternalControl != null)
            {
                ExternalControl.DataContext = this.DataContext;
            }
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T, or null once the root is passed without a match.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null)
                return null;

            //check if the parent matches the type we're looking for
            if (parentObject is T parent)
                return parent;

            //use recursion to proceed with next level
            return FindParent<T>(parentObject);
        }

        private void SHToggleButton_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void SHToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no Expander above the button, FindParent returns null, and the resulting
                // exception on the next line is swallowed by the empty catch.
                var expander = FindParent<Expander>(sender as FrameworkElement);
                expander.IsExpanded = false;
            }
            catch
            {
            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (!(sender as Expander).IsExpanded)
            {
                if (!((sender as FrameworkElement).DataContext as ChannelSettingsBase).IsEnabled)
                {
                    (sender as Expander).IsExpanded = false;
                }
            }
        }

        private void EnableOutputButton_Click(object sender, RoutedEventArgs e)
        {
            var channelSettings = (sender as FrameworkElement).DataContext as ChannelSettingsBase;
            // Enabling goes through the settings object itself, so any binding to IsEnabled
            // updates from that change.
            channelSettings.IsEnabled = true;
        }

        private async void AdvancedSettings_Click(object sender, RoutedEventArgs e)
        {
            var window = new AdvancedOptions(this.DataContext as IOutputManager);
            // CurrentOutputManager is cleared only after the awaited dialog has closed.
            await window.ShowDialogWindowAsync(this);
            (this.DataContext as IOutputManager).Settings.CurrentOutputManager = null;
        }

        private void OpenInANewwindow_Click(object sender, RoutedEventArgs e)
        {
            // The copy shares the same DataContext object, so both lists show and edit the same
            // channels.
            var ctrl = new OutputList()
            {
                DataContext = this.DataContext
            };
            ctrl.OpenInANewwindowButton.Visibility = Visibility.Collapsed;
            // The button is hidden in both controls, which keeps a second detached window from
            // being opened while one is open.
            OpenInANewwindowButton.Visibility = Visibility.Collapsed;
            var w = new SHMetroWindow()
            {
                Title = "Output settings",
                Content = ctrl,
                Owner = Window.GetWindow(this)
            };
            w.Show();
            // Set after Show so later DataContext changes on this control also reach the new
            // window.
            ExternalControl = ctrl;
            w.Closed += W_Closed;


        }

        /// <summary>
        /// Runs when the detached window closes; it shows the button again and stops forwarding
        /// DataContext.
        /// </summary>
        private void W_Closed(object sender, System.EventArgs e)
        {
            OpenInANewwindowButton.Visibility = Visibility.Visible;
            ExternalControl = null;
        }

        private async void forget_Click(object sender, RoutedEventArgs e)
        {
            var result = await SHMessageBox.Show("Are you sure you want to delete this sound card ? This operation can't be reverted. \r\n\r\nAll the settings will be deleted", "Confirm delete", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Forget is called only after the user confirms with OK, and it receives the
                // channel bound to the clicked button.
                var channelSettings = (sender as FrameworkElement).DataContext as ChannelSettingsBase;
                (this.DataContext as IOutputManager).Forget(channelSettings);
            }
        }

        private async void transfer_Click(object sender, RoutedEventArgs e)
        {
            var channelSettings = (sender as FrameworkElement).DataContext as ChannelSettingsBase;
            // Passes this control along with the channel, and the handler waits until Transfer
            // finishes.
            await (this.DataContext as IOutputManager).Transfer(this, channelSettings);
        }

        private async void forgetAll_Click(object sender, RoutedEventArgs e)
        {
            var result = await SHMessageBox.Show("Are you sure you want to delete all disconnected devices ? All the settings related to those devices will be lost.", "Confirm delete", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                (this.DataContext as IOutputManager).ForgetAllDisconnected();
            }
        }

        private async void addNewPedals(object sender, RoutedEventArgs e)
        {
            // The devices plugin UI is opened only when ShowAddDevice returns a non-null result.
            var result = await PluginManager.Instance.GetPlugin<Devices.DevicesPlugin>().ShowAddDevice(this);
            if (result != null)
            {
                PluginManager.Instance.ShowPluginUI<Devices.DevicesPlugin>();
            }
        }
    }
}
