/*
 * Settings panel for a rotary-actuator Stewart hexapod geometry, which it receives through the
 * Geometry dependency property. Its buttons open two windows on that same geometry object: a
 * resizable configuration dialog that is awaited, and a modeless simulator window kept on top.
 * Each window is handed the reference Geometry holds at click time. Changing the property
 * afterwards does not re-target windows that are already open.
 */
using SimHub.Plugins.Motion.Geometry.Common.Hexapods;
using SimHub.Plugins.Motion.Geometry.G6RotaryActuators.UI;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.G6Stewart.UI
{
    /// <summary>
    /// Interaction logic for RotaryHexapodSettingsUI.xaml
    /// </summary>
    public partial class RotaryHexapodSettingsUI : UserControl
    {

        /// <summary>
        /// The default is null, so Geometry stays null until the host sets or binds it. Both click
        /// handlers pass the value on as it is.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry6DOFsStewartRotary), typeof(RotaryHexapodSettingsUI), new PropertyMetadata(null));

        public Geometry6DOFsStewartRotary Geometry
        {
            get { return (Geometry6DOFsStewartRotary)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }


        public RotaryHexapodSettingsUI()
        {
            InitializeComponent();
        }
        private void SHButtonPrimary_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Event handlers are the usual place for async void. Nothing awaits the handler itself.
        /// </summary>
        private async void Configure_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new RotaryHexapodConfigurationDialog()
            {
                Geometry = Geometry
            };

            // The dialog starts at 1400 by 1100 and can be resized in both width and height.
            await dialog.ShowDialogWindowAsync(this, new Plugins.UI.SHDialogContentBase.WindowOptions()
            {
                DialogOptions = Plugins.UI.DialogOptions.Resizable |
                            Plugins.UI.DialogOptions.ResizableHeight |
                            Plugins.UI.DialogOptions.ResizableWidth,
                WindowStartWidth = 1400,
                WindowStartHeight = 1100
            });
        }

        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {
            // Show, not ShowDialog, is used, so the simulator is modeless and the handler returns
            // at once. Topmost keeps it above the main window while settings change.
            new HexapodSimulator()
            {
                Geometry = Geometry,
                Topmost = true
            }.Show();
        }
    }
}
