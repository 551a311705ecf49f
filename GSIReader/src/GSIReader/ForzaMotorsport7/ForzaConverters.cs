using System;
using System.Globalization;
using System.Windows.Data;

namespace GSIReader.ForzaMotorsport7
{
    /// <summary>
    /// Car class index (0 to 7) to its letter: D, C, B, A, S, R, P, X; other values stay numbers.
    /// </summary>
    public class ForzaClassToStringConverter : IValueConverter
    {
        private static readonly string[] Classes = { "D", "C", "B", "A", "S", "R", "P", "X" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var index = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return index >= 0 && index < Classes.Length ? Classes[index] : index.ToString(CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var index = Array.IndexOf(Classes, value as string);
            return index >= 0 ? index : Binding.DoNothing;
        }
    }

    /// <summary>
    /// Drivetrain index to its name: 0 FWD, 1 RWD, 2 AWD; other values stay numbers.
    /// </summary>
    public class ForzaSpecPerfIndexEnumConverter : IValueConverter
    {
        private static readonly string[] Drivetrains = { "FWD", "RWD", "AWD" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var index = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return index >= 0 && index < Drivetrains.Length ? Drivetrains[index] : index.ToString(CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var index = Array.IndexOf(Drivetrains, value as string);
            return index >= 0 ? index : Binding.DoNothing;
        }
    }
}
