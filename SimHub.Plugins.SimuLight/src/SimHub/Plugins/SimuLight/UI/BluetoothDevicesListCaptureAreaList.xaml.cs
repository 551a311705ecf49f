/*
 * User control that exposes one CaptureAreaGroup as a bindable dependency property for its XAML to
 * display. It adds no behavior beyond loading its components.
 */
using SimHub.Plugins.SimuLight.Models;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for BluetoothDevicesListCaptureAreaList.xaml
    /// </summary>
    public partial class BluetoothDevicesListCaptureAreaList : UserControl
    {
        public static readonly DependencyProperty CaptureAreaGroupProperty = DependencyProperty.Register(nameof(CaptureAreaGroup), typeof(CaptureAreaGroup), typeof(BluetoothDevicesListCaptureAreaList), new PropertyMetadata(null));

        public BluetoothDevicesListCaptureAreaList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// CLR wrapper over the dependency property. WPF bindings go through GetValue and SetValue
        /// directly, so code added here would not run on binding updates.
        /// </summary>
        public CaptureAreaGroup CaptureAreaGroup
        {
            get { return (CaptureAreaGroup)GetValue(CaptureAreaGroupProperty); }
            set { SetValue(CaptureAreaGroupProperty, value); }
        }
    }
}
