using System;

namespace TaltaZa.Extensions
{
    /// <summary>
    /// Removes one leading or trailing occurrence of a text, compared as asked.
    /// </summary>
    public static class StringTrimExtensions
    {
        public static string TrimStart(this string value, string prefix, StringComparison comparison)
        {
            if (value == null || string.IsNullOrEmpty(prefix) || !value.StartsWith(prefix, comparison))
            {
                return value;
            }
            return value.Substring(prefix.Length);
        }

        public static string TrimEnd(this string value, string suffix, StringComparison comparison)
        {
            if (value == null || string.IsNullOrEmpty(suffix) || !value.EndsWith(suffix, comparison))
            {
                return value;
            }
            return value.Substring(0, value.Length - suffix.Length);
        }
    }
}
