// Stand-in for AcTools.Utils.Helpers.StringExtension (outside library, not served): the string
// helpers the parts call.
using System;

namespace AcTools.Utils.Helpers
{
    public static class StringExtension
    {
        /// <summary>
        /// Replaces the last occurrence of what; the string is returned unchanged when it has none.
        /// </summary>
        public static string ReplaceLastOccurrence(this string s, string what, string replacement)
        {
            var index = s.LastIndexOf(what, StringComparison.Ordinal);
            return index < 0 ? s : s.Substring(0, index) + replacement + s.Substring(index + what.Length);
        }
    }
}
