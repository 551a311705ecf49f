/*
 * WPF control whose code-behind only loads its XAML and holds a TurtleBeachV1Device in the Device
 * dependency property. TurtleBeachV1Device.GetSettingsControls creates it with Device set to
 * itself, giving the markup a source for that device's members.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.Registry.Impl.TurtleBeach.UI
{
    /// <summary>
    /// Interaction logic for V1RaceStatus.xaml
    /// </summary>
    public partial class V1RaceStatus : UserControl
    {
        public V1RaceStatus()
        {
            InitializeComponent();
        }

        public TurtleBeachV1Device Device
        {
            get => (TurtleBeachV1Device)GetValue(DeviceProperty);
            set => SetValue(DeviceProperty, value);
        }

        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register(nameof(Device), typeof(TurtleBeachV1Device), typeof(V1RaceStatus), new PropertyMetadata(null));
    }
}
