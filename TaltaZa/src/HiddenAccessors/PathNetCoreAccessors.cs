// Stand-in for the hidden string accessor f.du and the hidden helper accessor 촓.쳙 that
// System/IO/PathNetCore.cs calls (no file of the repo holds them). It only lets the code compile:
// it decodes nothing and holds none of the hidden text. Each string member returns its own name.
using System;
using System.IO;

namespace f
{
    internal static class du
    {
        internal static string 쳺() => nameof(쳺);
        internal static string 촇() => nameof(촇);
        internal static string 쳞() => nameof(쳞);
        internal static string 촯() => nameof(촯);
    }
}

namespace 촓
{
    internal static class 쳙
    {
        // PathNetCore returns the path unchanged when this is false, before it looks for a common
        // part: read as "both full paths stand on the same root", compared as the caller asks.
        internal static bool 촮(string relativeTo, string path, StringComparison comparisonType)
            => string.Equals(Path.GetPathRoot(relativeTo), Path.GetPathRoot(path), comparisonType);

        // PathNetCore reads the result as the length of the leading part both paths share (0: none;
        // it then climbs from there and copies the rest of path from there): the equal leading
        // characters, cut back to the last separator unless one path ends where the other has one.
        internal static int 촮(string first, string second, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var max = Math.Min(first.Length, second.Length);
            var n = 0;
            while (n < max && string.Compare(first, n, second, n, 1, comparison) == 0)
            {
                n++;
            }
            if ((n == first.Length && (n == second.Length || 촮(second[n]))) || (n == second.Length && 촮(first[n])))
            {
                return n;
            }
            while (n > 0 && !촮(first[n - 1]))
            {
                n--;
            }
            return n;
        }

        // Used as "the path ends in a separator" (PathNetCore's pathEndsInSeparator).
        internal static bool 촓(string path) => path.Length > 0 && 촮(path[path.Length - 1]);

        // Used as "this character is a directory separator" (one more segment per match).
        internal static bool 촮(char c) => c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar;
    }
}
