// Written for GameReaderCommon: the name helpers its callers use; no TaltaZa file declared them.
using System;

namespace TaltaZa.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// First letter of each word, upper case: "Jane van Doe" gives "JVD".
        /// </summary>
        public static string GetInitials(this string name)
        {
            var words = name.Split(new[] { ' ', '\t', '-' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Concat(words.Select(i => char.ToUpperInvariant(i[0])));
        }

        /// <summary>
        /// First name cut to its initial, the rest kept: "Jane van Doe" gives "J. van Doe"; a
        /// single word is kept whole.
        /// </summary>
        public static string GetShortName(this string name)
        {
            var words = name.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2)
            {
                return name.Trim();
            }
            return char.ToUpperInvariant(words[0][0]) + ". " + string.Join(" ", words.Skip(1));
        }

        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes, as lowercase hexadecimal.
        /// </summary>
        public static string GetMd5Hash(this string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// The text's UTF-8 bytes in Base64.
        /// </summary>
        public static string ToBase64String(this string input)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(input));
        }

        /// <summary>
        /// Whether value occurs in source, compared with the invariant culture, ignoring case.
        /// </summary>
        public static bool ContainsInvariantIgnoreCase(this string source, string value)
        {
            return source.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
