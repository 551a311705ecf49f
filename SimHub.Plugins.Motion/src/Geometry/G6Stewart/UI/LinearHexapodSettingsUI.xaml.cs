/*
 * Code-behind for the linear hexapod settings panel. It holds the geometry as a dependency
 * property, and after the awaited configuration dialog finishes it rebuilds the embedded viewer
 * from the geometry's settings.
 */
using SimHub.Plugins.Motion.Geometry.Common.Hexapods;
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.G6Stewart.UI
{
    /// <summary>
    /// Interaction logic for LinearHexapodSettingsUI.xaml
    /// </summary>
    public partial class LinearHexapodSettingsUI : UserControl
    {
        public static readonly DependencyProperty GeometryProperty =
        DependencyProperty.Register("Geometry", typeof(IHexapodGeometry), typeof(LinearHexapodSettingsUI), new PropertyMetadata(null));

        public IHexapodGeometry Geometry
        {
            get { return (IHexapodGeometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        public LinearHexapodSettingsUI()
        {
            InitializeComponent();
        }

        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Geometry must be set. The viewer is only replaced once the dialog task completes, so it
        /// is rebuilt after any edits made in the dialog.
        /// </summary>
        private async void Configure_Click(object sender, RoutedEventArgs e)
        {
            await Geometry.ShowConfigurationDialog(this);
            hx.Children.Clear();
            // The new viewer has no view cube. If SettingsBase is not an IHexapodSettings, the
            // cast yields null and the viewer gets no geometry.
            hx.Children.Add(new HexapodViewer() { ShowViewCube = false, Geometry = Geometry.SettingsBase as IHexapodSettings });

        }

        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
