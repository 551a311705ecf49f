// Run-time stand-in for PresentationFramework's IValueConverter: the contract of the value converters (TaltaZa's),
// so that they load and convert under Mono in the tests.
using System.Globalization;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
