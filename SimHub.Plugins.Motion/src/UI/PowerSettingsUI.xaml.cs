/*
 * Panel for a motion device's power settings that opens modal dialogs for idling and safety delay
 * settings. Both handlers pass the control's current Device value to the dialog they open, so the
 * dialog edits the device this panel is bound to.
 */
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Логика взаимодействия для PowerSettingsUI.xaml
    /// </summary>
    public partial class PowerSettingsUI : UserControl
    {
        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register(nameof(Device), typeof(Simhub.Plugins.Motion.Settings.MotionDevice), typeof(PowerSettingsUI), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true when no value is set or bound.
        /// </summary>
        public static readonly DependencyProperty ShowControllerSafetiesProperty = DependencyProperty.Register(nameof(ShowControllerSafeties), typeof(bool), typeof(PowerSettingsUI), new PropertyMetadata(true));

        public Simhub.Plugins.Motion.Settings.MotionDevice Device
        {
            get => (Simhub.Plugins.Motion.Settings.MotionDevice)GetValue(DeviceProperty);
            set => SetValue(DeviceProperty, value);
        }
        public PowerSettingsUI()
        {
            InitializeComponent();
        }

        public bool ShowControllerSafeties
        {
            get => (bool)GetValue(ShowControllerSafetiesProperty);
            set => SetValue(ShowControllerSafetiesProperty, value);
        }

        /// <summary>
        /// async void is required by the event handler signature, and awaiting suspends the handler
        /// until the dialog closes.
        /// </summary>
        private async void EditInactivity_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new PowerSettingsUIIdlingDialog()
            {
                Device = Device
            };
            await dialog.ShowDialogAsync(this);
        }

        /// <summary>
        /// Follows the same pattern as the idling dialog, opening the safety delays dialog over
        /// this control.
        /// </summary>
        private async void EditDelays_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new PowerSettingsUISafetyDelaysDialog()
            {
                Device = Device
            };
            await dialog.ShowDialogAsync(this);
        }
    }
}
