using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace TaltaZa.Shell
{
    public static class PathExtensions
    {
        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int PathMatchSpecExW([MarshalAs(UnmanagedType.LPWStr)] string file, [MarshalAs(UnmanagedType.LPWStr)] string spec, MatchPatternFlags flags);

        public static string[] GetExtensions(this string input)
        {
            // Returns null, not an empty array, when there is no '|' separator.
            if (string.IsNullOrEmpty(input) || input.IndexOf('|') == -1)
            {
                return null;
            }
            var result = new List<string>();
            // input is something link *.json|*.json or "file|*.csv|json file|*.json|all files|*.*"
            var parts = input.Split('|');
            // DisplayName isn't important for this exercise
            for (int i = 1; i < parts.Length; i += 2)
            {
                // Odd-indexed parts hold patterns; each is split on commas without trimming, so
                // "json|*.json|all|*.*" gives {"*.json", "*.*"}.
                foreach (var s in parts[i].Split(','))
                {
                    result.Add(s);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// use PathMatchSpecEx to compare strings ex: MatchPattern("test.json", "*.json")
        /// can compare multiple patterns like *.csv;*.json
        /// </summary>
        public static bool MatchPattern(this string file, string spec, MatchPatternFlags flags)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }
            if (string.IsNullOrEmpty(spec))
            {
                // An empty spec matches every non-empty file name.
                return true;
            }
            if ((flags & MatchPatternFlags.PMF_EXTENSION_ONLY) != 0)
            {
                // Only the extension is matched: the name part stands as "*", which a spec like "*.json" takes.
                file = "*" + Path.GetExtension(file);
                flags &= ~MatchPatternFlags.PMF_EXTENSION_ONLY;
            }
            // Only S_OK (0) counts as a match; S_FALSE and error codes give false.
            return PathMatchSpecExW(file, spec, flags) == 0;
        }
    }
}
