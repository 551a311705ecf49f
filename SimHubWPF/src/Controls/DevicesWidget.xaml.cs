/*
 * Home-screen widget that lists devices from the devices plugin and opens editor, import and add
 * flows for them. The constructor subscribes to the plugin manager's game-loaded event and also
 * runs that handler once, so DevicesPlugin is filled both at creation and after each game load.
 * The click handlers then combine DevicesPlugin with the clicked item's DeviceInstance to build a
 * DeviceEditorDialog.
 */
using SimHubWPF.Models.Devices;
using SimHubWPF.Models.Homepage;
using SimHub.Plugins.HomeWidgets;
using SimHub.Plugins;
using SimHub.Plugins.Devices;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour DevicesWidget.xaml
    /// </summary>
    public partial class DevicesWidget : UserControl
    {
        public static readonly DependencyProperty WidgetSettingsProperty = DependencyProperty.Register(
           nameof(WidgetSettings), typeof(WidgetSettings), typeof(DevicesWidget));

        public static readonly DependencyProperty DevicesPluginProperty = DependencyProperty.Register(
           nameof(DevicesPlugin), typeof(DevicesPlugin), typeof(DevicesWidget));


        public DevicesWidget()
        {
            InitializeComponent();
            // WeakEventManager holds the handler weakly, so this subscription does not keep a
            // discarded widget alive; the event is matched by its name string.
            WeakEventManager<PluginManagerEvents, System.EventArgs>.AddHandler(PluginManagerEvents.Instance, "GameLoaded", GameLoaded);
            // Called directly so the plugin is set without waiting for the first game load.
            GameLoaded(null, null);


        }

        private void GameLoaded(object sender, System.EventArgs e)
        {
            // Invoke runs the assignment synchronously on the UI thread, which owns this
            // dependency object, whichever thread raised the event.
            Application.Current.Dispatcher.Invoke(() => {
                DevicesPlugin = PluginManager.Instance.GetPlugin<DevicesPlugin>();
            });
        }
        public DevicesPlugin DevicesPlugin
        {
            get => (DevicesPlugin)GetValue(DevicesPluginProperty);
            set => SetValue(DevicesPluginProperty, value);
        }
        public WidgetSettings WidgetSettings
        {
            get => (WidgetSettings)GetValue(WidgetSettingsProperty);
            set => SetValue(WidgetSettingsProperty, value);
        }
      
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // The device comes from the clicked element's data context, so one handler serves
            // every item in the list.
            DeviceInstance device = (sender as FrameworkElement).GetDataContext<DeviceInstance>();

            // When the data context yields no device, the click does nothing.
            if (device != null)
            {
                // Opens the device's popup control as the editor, together with the plugin's
                // shared settings; this path passes 1200 and 1000 to the dialog, while the
                // double-click path passes 1000 and 1000.
                await new DeviceEditorDialog() { Editor = device.WidgetPopupControlInstance, Settings = DevicesPlugin.DevicesPluginSettings, DeviceInstance = device }.ShowDialogWindowAsync(this, DialogOptions.None, 1200, 1000);

            }
        }


        private void showDevicePlugin_Click(object sender, RoutedEventArgs e)
        {
            PluginManager.GetInstance().ShowPluginUI<DevicesPlugin>();
        }

        private async void SHButtonImport_Click(object sender, RoutedEventArgs e)
        {
            // Import and add both call into DevicesPlugin, so they rely on GameLoaded having set
            // it.
            await DevicesPlugin.ShowImportDevice(this);
        }

        private async void SHButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            await DevicesPlugin.ShowAddDevice(this);
        }

        private async void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DeviceInstance device = (sender as FrameworkElement).GetDataContext<DeviceInstance>();

            if (device != null)
            {
                // Same editor as Button_Click; only the first size argument differs.
                await new DeviceEditorDialog() { Editor = device.WidgetPopupControlInstance, Settings =DevicesPlugin.DevicesPluginSettings, DeviceInstance = device }.ShowDialogWindowAsync(this, DialogOptions.None, 1000, 1000);

            }
        }
    }
}
