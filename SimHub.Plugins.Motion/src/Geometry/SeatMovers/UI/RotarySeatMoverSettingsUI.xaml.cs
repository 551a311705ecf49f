/*
 * Code-behind for the settings panel of a rotary two-DOF seat mover. The Geometry dependency
 * property holds the geometry; the configure button opens a configuration dialog bound to it, and
 * the secondary button opens a simulator window bound to it.
 */
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Geometry.G6RotaryActuators.UI;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Geometry.SeatMovers.UI
{
    /// <summary>
    /// Interaction logic for RotarySeatMoverSettingsUI.xaml
    /// </summary>
    public partial class RotarySeatMoverSettingsUI : UserControl
    {
        /// <summary>
        /// The default is null, so both dialogs receive null until Geometry is set.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(
            nameof(Geometry),
            typeof(Geometry2DOFSeatMoverRotary),
            typeof(RotarySeatMoverSettingsUI),
            new PropertyMetadata(default(Geometry2DOFSeatMoverRotary)));

        public RotarySeatMoverSettingsUI()
        {
            InitializeComponent();
        }

        public Geometry2DOFSeatMoverRotary Geometry
        {
            get => (Geometry2DOFSeatMoverRotary)GetValue(GeometryProperty);
            set => SetValue(GeometryProperty, value);
        }

        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Reads Geometry at click time, so the dialog gets whatever geometry is currently bound.
        /// The handler resumes after the dialog task completes.
        /// </summary>
        private async void Configure_Click(object sender, RoutedEventArgs e)
        {
            RotarySeatMoverConfigurationDialog dialog = new RotarySeatMoverConfigurationDialog()
            {
                Geometry = Geometry
            };


            await dialog.ShowDialogWindowAsync(this, new SHDialogContentBase.WindowOptions()
            {
                DialogOptions = DialogOptions.None,
                WindowStartWidth = 1400,
                WindowStartHeight = 1100,
            });
        }

        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {
            // Every click opens a new topmost simulator. Show does not wait for it to close, so
            // several can be open at once.
            SeatMoverSimulator seatMoverSimulator = new SeatMoverSimulator()
            {
                Geometry = Geometry,
                Topmost = true
            };
            seatMoverSimulator.Show();
        }
    }
}
