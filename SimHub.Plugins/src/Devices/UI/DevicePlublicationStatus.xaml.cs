/*
 * WPF user control that holds a DevicePublicationStatus value in a dependency property so its
 * markup and outside bindings can use it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.UI
{
    /// <summary>
    /// Logique d'interaction pour DevicePlublicationStatus.xaml
    /// </summary>
    public partial class DevicePlublicationStatus : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value starts as null and changes run no callback.
        /// </summary>
        public static readonly DependencyProperty DevicePublicationStatusProperty = DependencyProperty.Register("DevicePublicationStatus", typeof(DevicePublicationStatus), typeof(DevicePlublicationStatus));

        public DevicePlublicationStatus()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF bindings call GetValue and SetValue directly, so extra logic added to this wrapper
        /// would not run for them.
        /// </summary>
        public DevicePublicationStatus DevicePublicationStatus { get => (DevicePublicationStatus)GetValue(DevicePublicationStatusProperty); set => SetValue(DevicePublicationStatusProperty, value); }
    }
}
