// Written for AnimationEditor.xaml: its pixels and pen colour are System.Drawing colours, which WPF does not turn into brushes itself.
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.UI.Animation
{
    /// <summary>Shows a System.Drawing colour as a brush of the same colour.</summary>
    public class DrawingColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new SolidColorBrush(((System.Drawing.Color)value).ToMediaColor());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
