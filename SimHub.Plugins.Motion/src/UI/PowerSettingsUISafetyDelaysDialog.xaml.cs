/*
 * Dialog content for editing a motion device's safety delays, titled "Safety delays" with the OK
 * button shown. Its Device dependency property receives the device from the power settings panel.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.UI;
using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Логика взаимодействия для PowerSettingsUISafetyDelaysDialog.xaml
    /// </summary>
    public partial class PowerSettingsUISafetyDelaysDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register(nameof(Device), typeof(MotionDevice), typeof(PowerSettingsUISafetyDelaysDialog), new PropertyMetadata(null));

        public PowerSettingsUISafetyDelaysDialog()
        {
            InitializeComponent();

            // Title and ShowOk are set after InitializeComponent, so these values override any the
            // markup assigns.
            Title = "Safety delays";
            ShowOk = true;
        }

        public Simhub.Plugins.Motion.Settings.MotionDevice Device
        {
            get => (Simhub.Plugins.Motion.Settings.MotionDevice)GetValue(DeviceProperty);
            set => SetValue(DeviceProperty, value);
        }
    }
}
