/*
 * Maps an int or double to a Visibility: Visible only when the value equals exactly 1. Otherwise
 * it is Hidden if Hide is set and Collapsed if not. With ShowOnDebug set, the designer always
 * shows the element. Null gives DependencyProperty.UnsetValue, and other types pass through
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace TaltaZa.WPF.Converters
{
    public class IsOneToVisibilityConverter : MarkupExtension, IValueConverter
    {
        bool _Hide;
        bool _ShowOnDebug;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public bool Hide { get => _Hide; set => _Hide = value; }
        public bool ShowOnDebug { get => _ShowOnDebug; set => _ShowOnDebug = value; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }
            else
            if (value is int)
            {
                if (ShowOnDebug)
                {
                    // The new DependencyObject lets the design-mode flag be read without a real
                    // element.
                    if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                    {
                        return Visibility.Visible;
                    }
                }
                // A value of 1 is Visible; 0 or 2 is Collapsed, or Hidden when Hide is true, which
                // keeps its layout space.
                return (int)value == 1 ? Visibility.Visible : Hide ? Visibility.Hidden : Visibility.Collapsed;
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
                // Doubles are compared exactly, so a computed 0.9999999 is treated as not one.
                return (double)value == 1 ? Visibility.Visible : Hide ? Visibility.Hidden : Visibility.Collapsed;
            }

            // Values of other types, such as long or string, are returned as they are.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no reverse mapping, so only one-way bindings work.
            throw new NotImplementedException();
        }
    }
}
