/*
 * Code-behind for a preview control that stores a GeometryYawVRBypass instance in a dependency
 * property. The assigned geometry can then be bound by the control's markup, and the property is
 * null until a caller sets it.
 */
using HelixToolkit.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.Motion.Geometry.G6Bypass.UI
{
    /// <summary>
    /// Logique d'interaction pour YawVRSimulator.xaml
    /// </summary>
    public partial class YawVRSimulator : UserControl
    {

        public static readonly DependencyProperty GeometryYawVRBypassProperty =
    DependencyProperty.Register(nameof(GeometryYawVRBypass), typeof(GeometryYawVRBypass), typeof(YawVRSimulator));

        public YawVRSimulator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wrapper over GeometryYawVRBypassProperty; the getter casts the stored object back to
        /// GeometryYawVRBypass.
        /// </summary>
        public GeometryYawVRBypass GeometryYawVRBypass
        {
            get => (GeometryYawVRBypass)GetValue(GeometryYawVRBypassProperty);
            set => SetValue(GeometryYawVRBypassProperty, value);
        }
    }
}
