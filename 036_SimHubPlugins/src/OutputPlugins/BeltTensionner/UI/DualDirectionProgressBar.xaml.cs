using System.Windows;

namespace SimHub.Plugins.OutputPlugins.BeltTensionner.UI
{
    /// <summary>
    /// Logique d'interaction pour DualDirectionProgressBar.xaml
    /// </summary>
    public partial class DualDirectionProgressBar
    {
        /// <summary>
        /// When false, the default, the bar is laid out horizontally.
        /// </summary>
        public static readonly DependencyProperty VerticalProperty = DependencyProperty.Register(
            nameof(Vertical), typeof(bool), typeof(DualDirectionProgressBar), new PropertyMetadata(false));

        /// <summary>
        /// Maximum defaults to 100, and Value sits on the same scale on either side of zero.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(DualDirectionProgressBar), new PropertyMetadata(100d));


        /// <summary>
        /// Value defaults to 0, which draws nothing on either side.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(DualDirectionProgressBar), new PropertyMetadata(0d));

        public bool Vertical
        {
            get => (bool)GetValue(VerticalProperty);
            set => SetValue(VerticalProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }


        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public DualDirectionProgressBar()
        {
            InitializeComponent();
        }
    }
}
