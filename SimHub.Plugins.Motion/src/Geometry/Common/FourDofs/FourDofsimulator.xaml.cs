/*
 * Code-behind for a WPF control that only loads its XAML and exposes a Geometry dependency
 * property of type IFourDofsGeometry; no default value or change callback is registered, so
 * setting it runs no code here.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.Common.FourDofs
{
    /// <summary>
    /// Interaction logic for FourDofsSimulator.xaml
    /// </summary>
    public partial class FourDofsimulator : UserControl
    {
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(IFourDofsGeometry), typeof(FourDofsimulator));

        public FourDofsimulator()
        {
            InitializeComponent();
        }

        public IFourDofsGeometry Geometry
        {
            get { return (IFourDofsGeometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }
    }
}
