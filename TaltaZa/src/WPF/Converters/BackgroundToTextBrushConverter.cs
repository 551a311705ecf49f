/*
 * Chooses a black or white text brush that stays readable on a background color taken from a
 * binding. Convert accepts a System.Drawing.Color or a WPF Color, scores its brightness and
 * returns black for light backgrounds and white for dark ones. Null input gives white. Because it
 * derives from MarkupExtension and returns itself, XAML can use it inline without declaring a
 * resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using TaltaZa.Extensions;

namespace TaltaZa.WPF.Converters
{
    public class BackgroundToTextBrushConverter : MarkupExtension, IValueConverter
    {
        static SolidColorBrush _default;
        
        bool _Hide;
        bool _Invert;
        bool _ShowOnDebug;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        static BackgroundToTextBrushConverter()
        {
            _default = new SolidColorBrush();
            _default = new SolidColorBrush(Colors.Transparent);
            // Freezing makes the brush immutable, so it can be shared and used from other threads.
            _default.Freeze();
        }

        public Color ToColor(System.Drawing.Color color)
        {
            // Copies each channel one to one, alpha included.
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public bool Hide { get => _Hide; set => _Hide = value; }
        public bool Invert { get => _Invert; set => _Invert = value; }
        public bool ShowOnDebug { get => _ShowOnDebug; set => _ShowOnDebug = value; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                SolidColorBrush returnValue = new SolidColorBrush(Colors.White);
                // With no color bound, white text is returned.
                returnValue.Freeze();
                return returnValue;
            }
            else
            {
                // Any other value type keeps black, which scores zero below and so gets white
                // text.
                Color color = Colors.Black;

                if (value is System.Drawing.Color)
                {
                    System.Drawing.Color mainDrawingColor = (System.Drawing.Color)value;
                    // The ToMediaColor extension from TaltaZa.Extensions converts the GDI color to
                    // a WPF color.
                    color = mainDrawingColor.ToMediaColor();
                }
                else if (value is Color)
                {
                    Color oldMediaColor = (Color)value;
                    color = oldMediaColor;
                }

                // This is the Rec. 601 luma weighting scaled to 0..1, and alpha is ignored. Yellow
                // (255,255,0) gives 0.886 and gets black text; blue (0,0,255) gives 0.114 and gets
                // white text.
                double grayscale = ((0.299 * color.R) + (0.587 * color.G) + (0.114 * color.B)) / 255;

                Color brushColor = Colors.Black;

                // Exactly 0.5 is not greater, so it gets white.
                if (grayscale > 0.5)
                {
                    brushColor = Colors.Black;
                }
                else
                {
                    brushColor = Colors.White;
                }

                SolidColorBrush returnValue = new SolidColorBrush(brushColor);
                returnValue.Freeze();
                return returnValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
