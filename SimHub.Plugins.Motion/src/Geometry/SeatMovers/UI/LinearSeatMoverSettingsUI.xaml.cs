/*
 * WPF control that exposes a linear seat mover geometry as a dependency property. It opens the
 * configuration dialog or a simulator window for that geometry.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;
using SimHub.Plugins.Motion.Geometry.G6RotaryActuators.UI;
using SimHub.Plugins.Motion.Geometry.SeatMovers;

namespace SimHub.Plugins.Motion.Geometry.SeatMovers.UI
{
    public partial class LinearSeatMoverSettingsUI : UserControl
    {
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry2DOFSeatMoverLinear), typeof(LinearSeatMoverSettingsUI), new PropertyMetadata(null));

        public Geometry2DOFSeatMoverLinear Geometry
        {
            get { return (Geometry2DOFSeatMoverLinear)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        public LinearSeatMoverSettingsUI()
        {
            InitializeComponent();
        }

        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The caller waits until the resizable dialog is closed. The dialog opens at 1400 by 1100
        /// and is given the control's current Geometry.
        /// </summary>
        private async void Configure_Click(object sender, RoutedEventArgs e)
        {
            await new LinearSeatMoverConfigurationDialog() {Geometry = Geometry}.ShowDialogWindowAsync(this, new SimHub.Plugins.UI.SHDialogContentBase.WindowOptions()
            {
                DialogOptions = SimHub.Plugins.UI.DialogOptions.Resizable,
                WindowStartHeight = 1100,
                WindowStartWidth = 1400
            });
        }

        /// <summary>
        /// Opens a separate topmost window on the same Geometry instance and returns at once, so
        /// the user can keep working while it stays open.
        /// </summary>
        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {
            var simulator = new SeatMoverSimulator()
            {
                Geometry = Geometry,
                Topmost = true
            };

            simulator.Show();
        }
    }
}
