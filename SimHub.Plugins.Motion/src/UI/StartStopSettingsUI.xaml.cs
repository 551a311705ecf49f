/*
 * Start and stop settings panel for a motion device, exposing the device and a
 * ShowControllerSafeties flag as dependency properties for its markup to bind. It mirrors the
 * power settings panel's two properties and their defaults.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Логика взаимодействия для StartStopSettingsUI.xaml
    /// </summary>
    public partial class StartStopSettingsUI : UserControl
    {
        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register(nameof(Device), typeof(Simhub.Plugins.Motion.Settings.MotionDevice), typeof(StartStopSettingsUI), new PropertyMetadata(null));

        /// <summary>
        /// The default of true applies until the host sets or binds a value.
        /// </summary>
        public static readonly DependencyProperty ShowControllerSafetiesProperty = DependencyProperty.Register(nameof(ShowControllerSafeties), typeof(bool), typeof(StartStopSettingsUI), new PropertyMetadata(true));

        public StartStopSettingsUI()
        {
            InitializeComponent();
        }

        public Simhub.Plugins.Motion.Settings.MotionDevice Device
        {
            get => (Simhub.Plugins.Motion.Settings.MotionDevice)GetValue(DeviceProperty);
            // WPF bindings set the registered property directly and bypass this setter, so logic
            // added here would not run for bound values.
            set => SetValue(DeviceProperty, value);
        }

        public bool ShowControllerSafeties
        {
            get => (bool)GetValue(ShowControllerSafetiesProperty);
            set => SetValue(ShowControllerSafetiesProperty, value);
        }

        private void EditInactivity_Click(object sender, RoutedEventArgs e)
        {
        }

        private void EditDelays_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
