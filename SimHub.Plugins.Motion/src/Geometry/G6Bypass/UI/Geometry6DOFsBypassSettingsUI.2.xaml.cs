/*
 * Code-behind for a user control that exposes the six-axis bypass geometry through a Geometry
 * dependency property, null by default. Its wrapper only reads and writes that dependency
 * property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.G6Bypass.UI
{
    public partial class Geometry6DOFsBypassSettingsUI : UserControl
    {
        public Geometry6DOFsBypassSettingsUI()
        {
            InitializeComponent();
        }

        public Geometry6DOFsBypass Geometry
        {
            get { return (Geometry6DOFsBypass)base.GetValue(GeometryProperty); }
            set { base.SetValue(GeometryProperty, value); }
        }

        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.Register("Geometry", typeof(Geometry6DOFsBypass), typeof(Geometry6DOFsBypassSettingsUI), new PropertyMetadata(null));
    }
}
