// Written for SimHub.Plugins: the LEDs page of RenvenexRacingWheelDevice (GetSettingsControls shows it with the
// colour editor and the device); no file declared it. Its buttons call the device's profile methods.
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;

namespace SimHub.Plugins.OutputPlugins.RenvenexRacing
{
    public partial class SettingsControl : UserControl
    {
        public static readonly DependencyProperty ColorEditorProperty =
            DependencyProperty.Register(nameof(ColorEditor), typeof(IDefaultColorsEditor), typeof(SettingsControl), new PropertyMetadata(null));

        public static readonly DependencyProperty DeviceProperty =
            DependencyProperty.Register(nameof(Device), typeof(RenvenexRacingWheelDevice), typeof(SettingsControl), new PropertyMetadata(null));

        public SettingsControl()
        {
            InitializeComponent();
        }

        public IDefaultColorsEditor ColorEditor
        {
            get => (IDefaultColorsEditor)GetValue(ColorEditorProperty);
            set => SetValue(ColorEditorProperty, value);
        }

        public RenvenexRacingWheelDevice Device
        {
            get => (RenvenexRacingWheelDevice)GetValue(DeviceProperty);
            set => SetValue(DeviceProperty, value);
        }

        /// <summary>
        /// Device must be set before the buttons are clicked; these handlers do not check it.
        /// </summary>
        private void RestoreDefaults_Click(object sender, RoutedEventArgs e) => Device.RestoreDefaultColors();

        private void SaveProfile_Click(object sender, RoutedEventArgs e) => Device.CreatePresetFromCurrentColors();

        /// <summary>
        /// Load and delete take their profile from the clicked button's DataContext. Those buttons
        /// must therefore be bound to a RenvenexRacingWheelDeviceProfile, or the cast throws.
        /// </summary>
        private void LoadProfile_Click(object sender, RoutedEventArgs e) =>
            Device.LoadProfile((RenvenexRacingWheelDeviceProfile)((FrameworkElement)sender).DataContext);

        private void DeleteProfile_Click(object sender, RoutedEventArgs e) =>
            Device.DeleteProfile((RenvenexRacingWheelDeviceProfile)((FrameworkElement)sender).DataContext);
    }
}
