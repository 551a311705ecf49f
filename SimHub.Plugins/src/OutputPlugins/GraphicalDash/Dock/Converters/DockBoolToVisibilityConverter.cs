/*
 * Converts between bool and WPF Visibility for dock bindings, and makes every markup use of the
 * converter return one cached instance through a static map from type to instance. With a
 * Visibility target, true becomes Visible and false becomes the Visibility passed as parameter, or
 * Collapsed when no parameter is given. Null follows the same parameter-or-Collapsed rule, and any
 * other value becomes Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock.Converters
{
    class ConverterCreator
    {
        static readonly System.Collections.Generic.Dictionary<Type, object> ConverterMap = new System.Collections.Generic.Dictionary<Type, object>();
        /// <summary>
        /// Creates T on the first request and returns that same object on every later call.
        /// </summary>
        public static T Get<T>() where T : new()
        {
            if (!ConverterMap.ContainsKey(typeof(T)))
                ConverterMap.Add(typeof(T), new T());
            return (T)ConverterMap[typeof(T)];
        }
    }


    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class DockBoolToVisibilityConverter: MarkupExtension, IValueConverter
    {
        public object Convert(
          object value,
          Type targetType,
          object parameter,
          CultureInfo culture)
        {

            if ((value is bool && (bool)value == true && targetType == typeof(Visibility)))
                return Visibility.Visible;
            // False maps to hidden only when the target is Visibility; with any other target type
            // it falls through to the final Visible.
            if ((value is bool && (bool)value == false && targetType == typeof(Visibility)))
            {

                if (parameter is Visibility)
                    return (Visibility)parameter;
                else
                    return Visibility.Collapsed;
            }
            else if (value == null)
            {
                if (parameter is Visibility)
                    return (Visibility)parameter;
                else
                    return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }
        public object ConvertBack(
          object value,
          Type targetType,
          object parameter,
          CultureInfo culture)
        {
            if (!(value is Visibility))
                throw new ArgumentException("Invalid argument type. Expected argument: Visibility.", "value");

            if (targetType != typeof(bool))
                throw new ArgumentException("Invalid return type. Expected type: bool", "targetType");

            // Only Visible maps back to true; Hidden and Collapsed both give false.
            return (Visibility)value == Visibility.Visible;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each XAML use gets the shared cached instance rather than the object the parser just
            // created.
            return ConverterCreator.Get<DockBoolToVisibilityConverter>();
        }
    }

}
