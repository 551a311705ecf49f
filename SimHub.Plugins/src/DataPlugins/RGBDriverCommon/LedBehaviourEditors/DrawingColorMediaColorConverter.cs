// Written for LedColorEditorRGB's template (Themes/Generic.xaml): its Color is a System.Drawing colour, which the WPF colour picker does not take itself.
using System;
using System.Globalization;
using System.Windows.Data;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.LedBehaviourEditors
{
    /// <summary>Shows a System.Drawing colour as the WPF colour of the same ARGB, and takes a picked one back.</summary>
    public class DrawingColorMediaColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((System.Drawing.Color)value).ToMediaColor();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The picker holds a nullable colour; none picked leaves the source as it is.
            return value is System.Windows.Media.Color color ? color.ToDrawingColor() : Binding.DoNothing;
        }
    }
}
