/*
 * Lists every value of an enum type as a pair of the value and its display text, for use as a
 * binding source such as an item list. Convert takes a Type, gets the pairs from GetEnumValues and
 * drops the member whose integer equals ExcludedValue. GetEnumDescription is the shared lookup: it
 * reads the LocDescription attribute on the enum field and resolves it through
 * LocalizationProvider. EnumDescriptionConverter renders one value through LocDescription's own
 * copy of that lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;

namespace WelraLix {
    [ValueConversion(typeof(Type), typeof(IEnumerable<KeyValuePair<Enum, string>>))]
    public class EnumToCollectionConverter : MarkupExtension, IValueConverter {
        /// <summary>
        /// -1 means nothing is excluded, so an enum member whose value is -1 can never be excluded.
        /// </summary>
        public int ExcludedValue { get; set; } = -1;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Convert.ToInt32 turns the boxed enum into its underlying number. For example, with
            // ExcludedValue 2 a member equal to 2 is filtered out and all others pass.
            return GetEnumValues((Type)value).Where(i => ExcludedValue == -1 || !(System.Convert.ToInt32(i.Key) == ExcludedValue));
        }

        public static IEnumerable<KeyValuePair<Enum, string>> GetEnumValues(Type type) {
            return Enum.GetValues(type).Cast<Enum>().Select(i => new KeyValuePair<Enum, string>(i, EnumToCollectionConverter.GetEnumDescription(i)));
        }

        public static IEnumerable<KeyValuePair<Type, string>> GetEnumValues<Type>() where Type : Enum {
            // The generic parameter named Type hides System.Type inside this method, so
            // typeof(Type) is the enum type argument.
            return Enum.GetValues(typeof(Type)).Cast<Enum>().Select(i => new KeyValuePair<Type, string>((Type)i, EnumToCollectionConverter.GetEnumDescription(i)));
        }

        public static string GetEnumValue<Type>(Type value) where Type : Enum {
            return GetEnumDescription(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }

        public static string GetEnumDescription(Enum enumObj) {
            // The field is looked up by the value's name, so the attribute is read from the
            // declared enum member.
            LocDescription[] customAttributes = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes<LocDescription>(false).ToArray();

            // Members without the attribute fall back to their identifier name.
            if (customAttributes.Length == 0) {
                return enumObj.ToString();
            }

            LocDescription attrib = customAttributes[0];

            // Fallback order: the provider's translation, then the attribute's default text, then
            // the key itself.
            return LocalizationProvider.Instance.GetValue(attrib.Key, attrib.DefaultText) ?? attrib.DefaultText ?? attrib.Key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return this;
        }
    }

    /// <summary>
    /// Description converter for ItemTemplates
    /// </summary>
    public class EnumDescriptionConverter : MarkupExtension, IValueConverter {
        public override object ProvideValue(IServiceProvider serviceProvider) {
            return this;
        }
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return LocDescription.GetEnumDescription((Enum)value);
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Unlike the other converters here, ConvertBack yields an empty string instead of
            // null.
            return string.Empty;
        }
    }
}
