/*
 * Advanced-settings dialog for a DeviceInstance that shows only an OK button. Its title is looked
 * up with the key GenericDeviceSettings_Title, with "Advanced settings" passed as the second
 * argument.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp;
using SimHub.Plugins.UI;
using System.Windows;

namespace SimHub.Plugins.Devices.UI
{
    /// <summary>
    /// Logique d'interaction pour GenericDeviceSettings.xaml
    /// </summary>
    public partial class GenericDeviceSettings : SHDialogContentBase
    {
        public override string Title => WelraLix.SLoc.GetValue("GenericDeviceSettings_Title", "Advanced settings");

        /// <summary>
        /// Defaults to null, so DeviceInstance holds nothing until it is assigned.
        /// </summary>
        public static readonly DependencyProperty DeviceInstanceProperty = DependencyProperty.Register(
           "DeviceInstance", typeof(DeviceInstance), typeof(GenericDeviceSettings), new PropertyMetadata(null, null));

        public GenericDeviceSettings()
        {
            InitializeComponent();
            ShowOk = true;
        }

        public DeviceInstance DeviceInstance
        {
            get => (DeviceInstance)GetValue(DeviceInstanceProperty);
            set => SetValue(DeviceInstanceProperty, value);
        }
    }
}
