/*
 * Exposes a bindable CenterOfRotationOffset on a WPF user control so its XAML-defined content can
 * edit whatever offset is assigned or bound to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.Common.UI
{
    /// <summary>
    /// Editor for a center-of-rotation offset.
    /// </summary>
    public partial class CenterOfRotationEditor : UserControl
    {
        /// <summary>
        /// Registered as a dependency property so it can be the target of a WPF binding; the value
        /// stays null until one is set or bound.
        /// </summary>
        public static readonly DependencyProperty CenterOfRotationOffsetProperty =
            DependencyProperty.Register(
                nameof(CenterOfRotationOffset),
                typeof(CenterOfRotationOffset),
                typeof(CenterOfRotationEditor),
                new PropertyMetadata(null));

        public CenterOfRotationEditor()
        {
            // Builds the control's XAML-defined content, which must exist before anything on it is
            // used.
            InitializeComponent();
        }

        /// <summary>
        /// The offset being edited.
        /// </summary>
        public CenterOfRotationOffset CenterOfRotationOffset
        {
            // Reads and writes go through the dependency property system, so values supplied by
            // bindings are seen here.
            get { return (CenterOfRotationOffset)GetValue(CenterOfRotationOffsetProperty); }
            set { SetValue(CenterOfRotationOffsetProperty, value); }
        }
    }
}
