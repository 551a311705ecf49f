/*
 * WPF control with three bindable inputs: a SixDofsMotionCompensationSettings object, a Linear
 * flag that defaults to true, and an ImageSource illustration. The code-behind only registers and
 * wraps these properties, with no change callbacks.
 */
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.Motion.Geometry.Common.UI
{
    public partial class MotionCompensationSeatHeight : UserControl
    {
        public static readonly DependencyProperty MotionCompensationSettingsProperty = DependencyProperty.Register(nameof(MotionCompensationSettings), typeof(SixDofsMotionCompensationSettings), typeof(MotionCompensationSeatHeight), new PropertyMetadata(null));
        public static readonly DependencyProperty LinearProperty = DependencyProperty.Register(nameof(Linear), typeof(bool), typeof(MotionCompensationSeatHeight), new PropertyMetadata(true));
        public static readonly DependencyProperty IllustrationProperty = DependencyProperty.Register(nameof(Illustration), typeof(ImageSource), typeof(MotionCompensationSeatHeight), new PropertyMetadata(null));

        public MotionCompensationSeatHeight()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The accessors go through GetValue and SetValue so bindings, styles and defaults all
        /// resolve through the dependency property system. Logic added to these setters would be
        /// skipped when WPF sets the value through a binding.
        /// </summary>
        public SixDofsMotionCompensationSettings MotionCompensationSettings
        {
            get => (SixDofsMotionCompensationSettings)GetValue(MotionCompensationSettingsProperty);
            set => SetValue(MotionCompensationSettingsProperty, value);
        }

        public bool Linear
        {
            get => (bool)GetValue(LinearProperty);
            set => SetValue(LinearProperty, value);
        }

        /// <summary>
        /// Null, the default, means no illustration is set; any ImageSource, such as a bitmap or a
        /// drawing, can be assigned.
        /// </summary>
        public ImageSource Illustration
        {
            get => (ImageSource)GetValue(IllustrationProperty);
            set => SetValue(IllustrationProperty, value);
        }

    }
}
