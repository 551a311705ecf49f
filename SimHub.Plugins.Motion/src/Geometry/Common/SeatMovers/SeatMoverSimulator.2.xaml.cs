/*
 * Shows a window whose Geometry dependency property holds a seat mover geometry for data binding;
 * the constructor only loads the window's components.
 */
using GameReaderCommon;
using GameReaderCommon.MotionPlatform;
using HelixToolkit.Wpf;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.UI;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common.SeatMovers {
    public partial class SeatMoverSimulator : SHMetroWindow {
        /// <summary>
        /// Defaults to null and has no change callback, so setting it just stores the value.
        /// </summary>
        public static readonly System.Windows.DependencyProperty GeometryProperty = System.Windows.DependencyProperty.Register(nameof(Geometry), typeof(ISeatMoverGeometry), typeof(SeatMoverSimulator), new System.Windows.PropertyMetadata(null));

        public SeatMoverSimulator() {
            this.InitializeComponent();
        }

        public ISeatMoverGeometry Geometry {
            get { return (ISeatMoverGeometry)this.GetValue(GeometryProperty); }
            set { this.SetValue(GeometryProperty, value); }
        }
    }
}
