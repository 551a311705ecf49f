/*
 * Code-behind for the YawVR 3D view control, which stores its geometry in a GeometryYawVRBypass
 * dependency property. Get3DView sets that property when it creates the control, and it defaults
 * to null.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.G6Bypass.UI
{
    public partial class YawVRSimulator : UserControl
    {
        public YawVRSimulator()
        {
            InitializeComponent();
        }

        public GeometryYawVRBypass GeometryYawVRBypass
        {
            get { return (GeometryYawVRBypass)base.GetValue(GeometryYawVRBypassProperty); }
            set { base.SetValue(GeometryYawVRBypassProperty, value); }
        }

        public static readonly DependencyProperty GeometryYawVRBypassProperty =
            DependencyProperty.Register("GeometryYawVRBypass", typeof(GeometryYawVRBypass), typeof(YawVRSimulator), new PropertyMetadata(null));
    }
}
