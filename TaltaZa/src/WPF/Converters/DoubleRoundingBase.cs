using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace TaltaZa.WPF.Converters
{
    /// <summary>
    /// Rounds a bound number to the number of decimals given by the derived converter; other
    /// values pass through unchanged.
    /// </summary>
    public abstract class DoubleRoundingBase : MarkupExtension, IValueConverter
    {
        private readonly int decimals;

        protected DoubleRoundingBase(int decimals)
        {
            this.decimals = decimals;
        }

        /// <summary>
        /// Returning itself lets the converter be used inline as a markup extension without a
        /// resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only floating-point and decimal values are rounded, and the result is always a
            // double; integers pass through.
            if (value is double || value is float || value is decimal)
            {
                // Math.Round rounds midpoints to even, e.g. 2.5 with 0 decimals gives 2.
                return Math.Round(System.Convert.ToDouble(value, culture), decimals);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only strings that parse in the binding culture are rounded back; anything else is
            // returned unchanged.
            if (value is string s && double.TryParse(s, NumberStyles.Float, culture, out var d))
            {
                return Math.Round(d, decimals);
            }
            return value;
        }
    }
}
