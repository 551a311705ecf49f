/*
 * Maps an int or double to a Visibility. The result is Visible when the number is strictly greater
 * than TriggerValue; otherwise it is Hidden if Hide is set and Collapsed if not. With ShowOnDebug
 * set, the designer always shows the element. Null gives DependencyProperty.UnsetValue, and other
 * types pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace TaltaZa.WPF.Converters
{
    public class IsMoreThanVisibilityConverter : MarkupExtension, IValueConverter
    {
        bool _Hide;
        bool _ShowOnDebug;
        double _TriggerValue;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public bool Hide { get => _Hide; set => _Hide = value; }
        public bool ShowOnDebug { get => _ShowOnDebug; set => _ShowOnDebug = value; }
        /// <summary>
        /// TriggerValue defaults to 0, so if it is left unset, only positive numbers show.
        /// </summary>
        public double TriggerValue { get => _TriggerValue; set => _TriggerValue = value; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // UnsetValue makes the binding fall back to its FallbackValue or the property
                // default.
                return DependencyProperty.UnsetValue;
            }
            else
            if (value is int)
            {
                if (ShowOnDebug)
                {
                    // A new DependencyObject is passed because the converter has no element of its
                    // own to ask.
                    if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                    {
                        return Visibility.Visible;
                    }
                }
                // An int is compared as a double. With TriggerValue 0, a value of 0 is not greater
                // and collapses, or is hidden when Hide is true.
                return (int)value > TriggerValue ? Visibility.Visible : Hide ? Visibility.Hidden : Visibility.Collapsed;
            }
            else
            if (value is double)
            {
                if (ShowOnDebug)
                {
                    if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                    {
                        return Visibility.Visible;
                    }
                }
                return (double)value > TriggerValue ? Visibility.Visible : Hide ? Visibility.Hidden : Visibility.Collapsed;
            }

            // Values of other types, such as long or string, are returned as they are.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no reverse mapping, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
