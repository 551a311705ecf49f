/*
 * Code-behind for the 6-DOF bypass settings panel. It holds the Geometry6DOFsBypass being edited
 * in a dependency property, so the panel's bindings and the code that assigns the geometry use the
 * same value.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.G6Bypass.UI
{
    /// <summary>
    /// Logique d'interaction pour Geometry6DOFsBypassSettingsUI.xaml
    /// </summary>
    public partial class Geometry6DOFsBypassSettingsUI : UserControl
    {
        /// <summary>
        /// Registered with no default metadata, so Geometry is null until it is set.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.Register(nameof(Geometry), typeof(Geometry6DOFsBypass), typeof(Geometry6DOFsBypassSettingsUI));

        public Geometry6DOFsBypassSettingsUI()
        {
            InitializeComponent();
        }

        public Geometry6DOFsBypass Geometry
        {
            get => (Geometry6DOFsBypass)GetValue(GeometryProperty);
            set => SetValue(GeometryProperty, value);
        }
    }
}
