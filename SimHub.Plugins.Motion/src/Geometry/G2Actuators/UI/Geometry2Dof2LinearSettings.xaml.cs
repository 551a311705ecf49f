/*
 * Holds a Geometry2Dof2Linear for editing in a WPF user control, keeping it only in the Geometry
 * dependency property that the XAML can bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.G2Actuators.UI
{
    /// <summary>
    /// Logica di interazione per Geometry2Dof2LinearSettings.xaml
    /// </summary>
    public partial class Geometry2Dof2LinearSettings : UserControl
    {
        /// <summary>
        /// The default value is null, so bindings see no geometry until a host assigns one through
        /// Geometry.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(nameof(Geometry), typeof(Geometry2Dof2Linear), typeof(Geometry2Dof2LinearSettings), new PropertyMetadata(null));

        public Geometry2Dof2LinearSettings()
        {
            InitializeComponent();
        }

        public Geometry2Dof2Linear Geometry
        {
            get { return (Geometry2Dof2Linear)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }
    }
}
