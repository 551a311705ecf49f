/*
 * Turns a single enum value into its display text by delegating to
 * EnumToCollectionConverter.GetEnumDescription. A XAML binding reaches it through
 * EnumToTitleConverter, and code reaches it through EnumLoc.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace WelraLix {
    [ValueConversion(typeof(Type), typeof(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<Enum, string>>))]
    public class EnumToTitleConverter : MarkupExtension, IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return EnumToCollectionConverter.GetEnumDescription((Enum)value);
        }
        public override object ProvideValue(IServiceProvider serviceProvider) {
            // Returning the instance lets XAML use the converter inline as a markup extension,
            // without declaring it as a resource.
            return this;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Conversion is one way, so a binding that writes back receives null.
            return null;
        }
    }

    public static class EnumLoc {
        public static string GetDescription(Enum value) {
            return EnumToCollectionConverter.GetEnumDescription(value);
        }
    }

}
