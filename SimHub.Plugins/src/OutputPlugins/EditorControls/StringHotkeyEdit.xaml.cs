/*
 * WPF value converter that negates doubles in both directions, so converting back restores the
 * original number; any other value, null included, passes through unchanged.
 */
namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    public class NegatingConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, 12.5 becomes -12.5 and converts back to 12.5.
            return value is double
                ? -(double)value
                : value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is double
                ? -(double)value
                : value;
        }

    }
}
