/*
 * A WPF user control whose only code is a Geometry dependency property of type
 * IThreeDofsRotaryGeometry, which the control's markup can bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.Common.ThreeDofsRotarys
{
    /// <summary>
    /// Interaction logic for ThreeDofsRotarySimulator.xaml
    /// </summary>
    public partial class ThreeDofsRotarySimulator : UserControl
    {
        #region DependencyProperty

        /// <summary>
        /// Default is null, and there is no change callback, so setting it runs no code in this
        /// class.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(IThreeDofsRotaryGeometry), typeof(ThreeDofsRotarySimulator), new PropertyMetadata(null));


        public IThreeDofsRotaryGeometry Geometry
        {
            get { return (IThreeDofsRotaryGeometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        public ThreeDofsRotarySimulator()
        {
            InitializeComponent();
        }
        #endregion
    }
}
