/*
 * Code-behind for the sway settings view, holding the SwayAxis it edits in a dependency property
 * named Axis so the view's bindings can reach that axis.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Sway
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SwayAxisSettingsEditor.xaml
    /// </summary>
    public partial class SwayAxisSettingsEditor : UserControl
    {
        public SwayAxisSettingsEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered under the name Axis with SwayAxis as its type.
        /// </summary>
        public static readonly DependencyProperty AxisProperty =
            DependencyProperty.Register(nameof(Axis), typeof(SwayAxis), typeof(SwayAxisSettingsEditor));
        public SwayAxis Axis
        {
            get { return (SwayAxis)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }


    }
}
