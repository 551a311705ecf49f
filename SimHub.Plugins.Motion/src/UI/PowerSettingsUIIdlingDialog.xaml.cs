// Written for PowerSettingsUI (its EditInactivity_Click opens it): edits the device's inactivity
// (idling) settings held in MotionDevice.PowerSettings, like its sibling PowerSettingsUISafetyDelaysDialog.
using System;
using System.Windows;
using SimHub.Plugins.UI;
using Simhub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Motion.UI
{
    public partial class PowerSettingsUIIdlingDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register(nameof(Device), typeof(MotionDevice), typeof(PowerSettingsUIIdlingDialog), new PropertyMetadata(null));

        public PowerSettingsUIIdlingDialog()
        {
            InitializeComponent();
            idleDetectionCombo.ItemsSource = Enum.GetValues(typeof(IdleDetection));

            Title = "Inactivity";
            ShowOk = true;
        }

        public MotionDevice Device
        {
            get => (MotionDevice)GetValue(DeviceProperty);
            set => SetValue(DeviceProperty, value);
        }
    }
}
