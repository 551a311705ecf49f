using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WelraLix
{
    public static class CultureHelper
    {
        static CultureHelper()
        {
            // Fallback culture for resx files whose name carries no recognizable culture suffix.
            DefaultCulture = new CultureInfo("en");
            var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            // Keyed case-insensitively, so "EN-us" and "en-US" find the same culture.
            Cultures = new(StringComparer.OrdinalIgnoreCase);
            foreach (var culture in cultures)
            {
                // Skips the invariant culture, whose name is empty and would never be a file
                // suffix.
                if (!string.IsNullOrEmpty(culture.Name))
                {
                    Cultures[culture.Name] = culture;
                }
            }
        }

        /// <summary>
        /// get the culture, with a prio to the exact match on the name
        /// </summary>
        public static CultureInfo? TryGetExact(string? code)
        {
            // Null, empty or blank codes never match a culture.
            if (string.IsNullOrWhiteSpace(code)) return null;

            // exact lookup
            if (Cultures.TryGetValue(code, out var c))
                return c;

            // also honor specific Windows custom cultures not listed in mscorlib's LCID table
            if (code.StartsWith("zh-", StringComparison.OrdinalIgnoreCase))
            {
                // Constructing the culture directly can succeed for zh- names that GetCultures did
                // not list; a failure just continues with the other lookups.
                try { return new CultureInfo(code); }
                catch { /* fall through to the remaining lookups */ }
            }

            // optional: casing-insensitive exact (no bucketing)
            if (Cultures.TryGetValue(code.ToLowerInvariant(), out c)) return c;
            if (Cultures.TryGetValue(code.ToUpperInvariant(), out c)) return c;

            return null;
        }



        public static ParsedResxFile ParseResxFile(string path)
        {
            var fileName = Path.GetFileNameWithoutExtension(path);
            // For "Strings.fr-FR.resx" the tokens are "Strings" and "fr-FR"; only the last one is
            // tried as a culture.
            var tokens = fileName.Split('.');

            // Try to interpret the last piece as a culture code.
            var code = tokens.Last();
            var culture = CultureHelper.TryGetExact(code);

            // If we have a hit, build baseName without that last piece; otherwise default culture.
            string baseName;
            if (culture != null)
                baseName = string.Join(".", tokens.Take(tokens.Length - 1));
            else
            {
                // No culture suffix: the whole name is the base name, and the file counts as the
                // default culture.
                baseName = fileName;
                culture = CultureHelper.DefaultCulture;
            }

            return new ParsedResxFile(path, baseName, culture);
        }

        public static bool IsInvalidEnglish(ParsedResxFile f)
        {
            // True for a file that resolves to "en" but still carries a suffix, e.g.
            // "Strings.en.resx" rather than "Strings.resx".
            return f.Culture.Name == "en" && !Path.GetFileNameWithoutExtension(f.FileName).Equals(f.BaseName, StringComparison.OrdinalIgnoreCase);
        }
        public static readonly HashSet<string> ValidNames;
        public static readonly Dictionary<string, CultureInfo> Cultures;
        public static readonly CultureInfo DefaultCulture;
    }
}
