/*
 * Multi-value converter that multiplies each numeric binding value, and an optional numeric
 * parameter, into one gain and returns it as one-decimal text with an optional trailing suffix.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{

    public class MultiplyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double result = 1.0;

            for (int i = 0; i < values.Length; i++)
            {
                // A string in the last slot is the suffix, not a factor, and unparsable values are
                // skipped; e.g. {0.5, "2", " %"} with parameter "100" gives "Incl effect gain :
                // 100.0 %".
                if (i == values.Length - 1 && values[i] is string) break;
                if (double.TryParse(values[i]?.ToString(), out double val))
                {
                    result *= val;
                }
            }

            if (parameter != null && double.TryParse(parameter.ToString(), out double p))
                result *= p;

            string suffix = values.LastOrDefault() as string ?? "";

            return string.Format("Incl effect gain : {0:F1}{1}", result, suffix).TrimEnd(); ;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: the formatted text cannot be turned back into the source values.
            throw new NotSupportedException();
        }
    }

}
