// Stand-in for ColorBox's ColorBox control (outside library, not served): a text box that shows the
// edited brush's colour as #AARRGGBB and takes a typed colour back as a solid brush; Brush binds two-way
// and ColorChanged is raised when the brush changes.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ColorBox
{
    public class ColorChangedEventArgs : EventArgs
    {
        public ColorChangedEventArgs(Brush brush)
        {
            Brush = brush;
        }

        public Brush Brush { get; }
    }

    public class ColorBox : TextBox
    {
        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(nameof(Brush), typeof(Brush), typeof(ColorBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBrushChanged));

        public event EventHandler<ColorChangedEventArgs> ColorChanged;

        public Brush Brush
        {
            get => (Brush)GetValue(BrushProperty);
            set => SetValue(BrushProperty, value);
        }

        private static void OnBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (ColorBox)d;
            box.Text = (e.NewValue as SolidColorBrush)?.Color.ToString() ?? "";
            box.ColorChanged?.Invoke(box, new ColorChangedEventArgs((Brush)e.NewValue));
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            try
            {
                Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Text));
            }
            catch (FormatException)
            {
            }
        }
    }
}
