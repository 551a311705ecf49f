/*
 * WPF code-behind for the seat mover simulator view, exposing a Geometry dependency property
 * through which the view's bindings receive an ISeatMoverGeometry.
 */
using System.Windows;

namespace SimHub.Plugins.Motion.Geometry.Common.SeatMovers
{
    public partial class SeatMoverSimulator
    {
        public SeatMoverSimulator()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(nameof(Geometry), typeof(ISeatMoverGeometry), typeof(SeatMoverSimulator), new PropertyMetadata(null));
        public ISeatMoverGeometry Geometry
        {
            get { return (ISeatMoverGeometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }
    }
}
