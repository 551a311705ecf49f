/*
 * Shows an integer as text and reads it back. Convert formats the number with a fetched format
 * string, pads it to four characters and puts a fetched prefix in front. ConvertBack swaps that
 * prefix for another fetched string, parses the result as hex and rejects anything above 0xFFFF.
 * Any failure in either direction returns the input unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace TaltaZa.WPF.Converters
{
    public class IntToHexConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // UInt32 is handled on its own because Convert.ToInt32 throws for values above
                // int.MaxValue.
                if (value is UInt32)
                {
                    UInt32 valueInt = (UInt32)value;
                    // Padding applies to the digits before the prefix is added. "1A" becomes
                    // "001A", and longer results are not cut.
                    return ff2598.f.日259825.日259b259a() + valueInt.ToString(ff2598.f.日259825.日2598259d()).PadLeft(4, '0');
                }
                else
                {
                    return ff2598.f.日259825.日259b259a() + System.Convert.ToInt32(value).ToString(ff2598.f.日259825.日2598259d()).PadLeft(4, '0');
                }
            }
            catch (Exception)
            {
                // Values that cannot be converted reach the view unchanged.
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var number = Int32.Parse(value.ToString().Replace(ff2598.f.日259825.日259b259a(), ff2598.f.日259825.日2599259f()), NumberStyles.HexNumber);
                // Values over 0xFFFF throw here, and the catch below turns that into returning the
                // original text.
                if (number > 0xFFFF)
                {
                    throw new Exception(ff2598.f.日259825.日2599259e());
                }
                return number;
            }
            catch (Exception)
            {
                return value;
            }
        }
    }
}
