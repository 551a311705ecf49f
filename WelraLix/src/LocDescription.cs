/*
 * Attribute that tags a member, typically an enum field, with a localization key and fallback
 * text. GetEnumDescription reads it back through reflection and resolves it via
 * LocalizationProvider.
 */
using System;
using System.Linq;
using System.Reflection;

namespace WelraLix {
    /// <summary>
    /// Enum description
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocDescription : Attribute {
        public LocDescription(string key, string defaultText) {
            Key = key;
            DefaultText = defaultText;
        }

        public string Key { get; }
        public string DefaultText { get; }

        /// <summary>
        /// Gets the description for the given Enum
        /// </summary>
        public static string GetEnumDescription(Enum enumObj) {
            // Unlike the copy in EnumToCollectionConverter, a null value returns null instead of
            // reaching GetType.
            if (enumObj == null)
                return null;

            LocDescription[] customAttributes = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes<LocDescription>(false).ToArray();

            if (customAttributes.Length == 0) {
                return enumObj.ToString();
            }

            // Only the first attribute counts. AttributeUsage leaves AllowMultiple false, so there
            // is at most one.
            LocDescription attrib = customAttributes[0];

            return LocalizationProvider.Instance.GetValue(attrib.Key, attrib.DefaultText) ?? attrib.DefaultText ?? attrib.Key;
        }
    }
}
