/*
 * A single pin label of a board view, exposing dependency properties for pin name, PWM flag, group
 * number, usage text and side. Change callbacks recolour the control: the PWM flag picks the type
 * badge colours, and the group number picks the role background from a small palette.
 * BoardExtensions.Update writes Usage and GroupNumber.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TemplateFiller.PinoutControls
{
    /// <summary>
    /// Logique d'interaction pour PinLabel.xaml
    /// </summary>
    public partial class PinLabel : UserControl
    {
        /// <summary>
        /// Group palette of six colours, indexed by GroupNumber modulo its length; group 7 uses
        /// index 1.
        /// </summary>
        private static readonly Color[] colors = new Color[]
        {
            (Color)ColorConverter.ConvertFromString("#008F7A"),
            (Color)ColorConverter.ConvertFromString("#845EC2"),
            (Color)ColorConverter.ConvertFromString("#2C73D2"),
            (Color)ColorConverter.ConvertFromString("#0081CF"),
            (Color)ColorConverter.ConvertFromString("#0089BA"),
            (Color)ColorConverter.ConvertFromString("#008E9B"),
        };

        /// <summary>
        /// Index 0 is for a non-PWM pin and index 1 for a PWM pin, paired with pinTypeTextcolors
        /// below.
        /// </summary>
        private static readonly Color[] pinTypecolors = new Color[]
        {
            Colors.Gray,
            (Color) ColorConverter.ConvertFromString("#FFD73F")
        };

        private static readonly Color[] pinTypeTextcolors = new Color[]
        {
            Colors.White,
            Colors.Black
        };

        /// <summary>
        /// WPF invokes the callback only when the value changes, so a label left at the default
        /// false keeps the colours set in its XAML.
        /// </summary>
        public static readonly DependencyProperty PWMProperty = DependencyProperty.Register("PWM", typeof(bool), typeof(PinLabel), new PropertyMetadata(false, pinTypeChanged));
        public static readonly DependencyProperty PinNameProperty = DependencyProperty.Register(nameof(PinName), typeof(string), typeof(PinLabel), new PropertyMetadata("12"));
        /// <summary>
        /// The default of -1 does not trigger pinGroupChanged; colouring starts with the first
        /// assigned group.
        /// </summary>
        public static readonly DependencyProperty GroupNumberProperty = DependencyProperty.Register(nameof(GroupNumber), typeof(int), typeof(PinLabel), new PropertyMetadata(-1, pinGroupChanged));
        public static readonly DependencyProperty UsageProperty = DependencyProperty.Register(nameof(Usage), typeof(string), typeof(PinLabel));
        public static readonly DependencyProperty RightProperty = DependencyProperty.Register(nameof(Right), typeof(bool), typeof(PinLabel), new PropertyMetadata(false));

        public PinLabel()
        {
            InitializeComponent();
        }

        public bool IsPWM
        {
            get { return (bool)GetValue(PWMProperty); }
            set { SetValue(PWMProperty, value); }
        }

        /// <summary>
        /// Repaints both type borders and both type labels together, using the current IsPWM value.
        /// </summary>
        static void pinTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PinLabel label = d as PinLabel;
            label.typeBorder1.Background = new SolidColorBrush(pinTypecolors[label.IsPWM ? 1 : 0]);
            label.typeBorder2.Background = new SolidColorBrush(pinTypecolors[label.IsPWM ? 1 : 0]);
            label.typeLabel1.Foreground = new SolidColorBrush(pinTypeTextcolors[label.IsPWM ? 1 : 0]);
            label.typeLabel2.Foreground = new SolidColorBrush(pinTypeTextcolors[label.IsPWM ? 1 : 0]);
        }

        public string PinName
        {
            get { return (string)GetValue(PinNameProperty); }
            set { SetValue(PinNameProperty, value); }
        }

        public int GroupNumber
        {
            get { return (int)GetValue(GroupNumberProperty); }
            set { SetValue(GroupNumberProperty, value); }
        }

        /// <summary>
        /// Both role labels get the same background; the modulo wraps group numbers past the
        /// palette size.
        /// </summary>
        static void pinGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PinLabel label = d as PinLabel;
            label.roleLabel1.Background = new SolidColorBrush(colors[label.GroupNumber % colors.Length]);
            label.roleLabel2.Background = new SolidColorBrush(colors[label.GroupNumber % colors.Length]);
        }

        public string Usage
        {
            get { return (string)GetValue(UsageProperty); }
            set { SetValue(UsageProperty, value); }
        }

        public bool Right
        {
            get { return (bool)GetValue(RightProperty); }
            set { SetValue(RightProperty, value); }
        }
    }
}
