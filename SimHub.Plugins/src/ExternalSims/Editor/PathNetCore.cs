using System;

namespace System.IO
{
    /// <summary>
    /// Path.GetRelativePath, which .NET Framework lacks.
    /// </summary>
    public static class PathNetCore
    {
        /// <summary>
        /// The path of <paramref name="path"/> seen from the folder <paramref name="relativeTo"/>;
        /// the full path when the two are on different roots.
        /// </summary>
        public static string GetRelativePath(string relativeTo, string path)
        {
            var from = Path.GetFullPath(relativeTo);
            var to = Path.GetFullPath(path);
            if (!from.EndsWith(Path.DirectorySeparatorChar.ToString()))
                from += Path.DirectorySeparatorChar;
            var fromUri = new Uri(from);
            var toUri = new Uri(to);
            if (fromUri.Scheme != toUri.Scheme || !string.Equals(Path.GetPathRoot(from), Path.GetPathRoot(to), StringComparison.OrdinalIgnoreCase))
                return to;
            var relative = Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString());
            return relative.Length == 0 ? "." : relative.Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
