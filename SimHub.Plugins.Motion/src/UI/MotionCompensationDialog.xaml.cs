/*
 * Hosts the VR motion compensation dialog, which shows only an OK button and carries the edited
 * motion device as a bindable dependency property. Callers set MotionDevice before showing it and
 * may call ActivateSensorPage to open on the sensor tab.
 */
using SimHub.Plugins.UI;

using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Logique d'interaction pour MotionCompensationDialog.xaml
    /// </summary>
    public partial class MotionCompensationDialog : SHDialogContentBase
    {
        /// <summary>
        /// Defaults to null, so bindings in the view see no device until a caller assigns one.
        /// </summary>
        public static readonly DependencyProperty MotionDeviceProperty =
            DependencyProperty.Register("MotionDevice", typeof(Simhub.Plugins.Motion.Settings.MotionDevice), typeof(MotionCompensationDialog), new PropertyMetadata(null, null));

        public MotionCompensationDialog()
        {
            InitializeComponent();
            ShowOk = true;
            Title = "VR Motion compensation";
        }

        public Simhub.Plugins.Motion.Settings.MotionDevice MotionDevice
        {
            get { return (Simhub.Plugins.Motion.Settings.MotionDevice)GetValue(MotionDeviceProperty); }
            set { SetValue(MotionDeviceProperty, value); }
        }

        internal void ActivateSensorPage()
        {
            // Works only after InitializeComponent has created tabControl and sensorTab.
            tabControl.SelectedItem = sensorTab;
        }
    }
}
