/*
 * Small file-system helpers for the link and definition polling. Each one swallows I/O and path
 * errors and returns a neutral value (0, null or its input), so one unreadable or malformed file
 * cannot stop a polling pass.
 */
using System;
using System.IO;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    internal class DefinitionHelpers
    {
        /// <summary>
        /// Returns 0 on any exception. Callers only compare the value with the one they saw last,
        /// to detect changes.
        /// </summary>
        public static long SafeGetLastWriteUtcTicks(string path)
        {
            try { return File.GetLastWriteTimeUtc(path).Ticks; }
            catch { return 0L; }
        }

        /// <summary>
        /// Lines are read lazily, so the file is only read up to its first non-blank line. The
        /// result is that line trimmed, or null when the file is empty, all blank or unreadable.
        /// </summary>
        public static string SafeReadFirstNonEmptyLine(string path)
        {
            try
            {
                foreach (var l in File.ReadLines(path))
                {
                    var t = (l ?? "").Trim();
                    if (!string.IsNullOrEmpty(t)) return t;
                }
            }
            catch { }
            return null;
        }

        public static string ResolveManifestPath(string linkValue, string baseFolder)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(linkValue)) return null;

                // Quotes are stripped after trimming, so a line like  "..\Definitions\car.simdef"
                // becomes ..\Definitions\car.simdef before it is resolved.
                linkValue = linkValue.Trim().Trim('"');

                if (Path.IsPathRooted(linkValue))
                    return Path.GetFullPath(linkValue);

                var combined = Path.Combine(baseFolder, linkValue);
                return Path.GetFullPath(combined);
            }
            catch
            {
                return null;
            }
        }

        public static bool PathEquals(string a, string b)
        {
            // Both sides are made absolute before an ordinal case-insensitive compare, so a
            // relative and an absolute spelling of the same file match. Two nulls compare equal.
            return string.Equals(NormalizePath(a), NormalizePath(b), StringComparison.OrdinalIgnoreCase);
        }

        private static string NormalizePath(string p)
        {
            if (string.IsNullOrWhiteSpace(p)) return p;

            try { return Path.GetFullPath(p); }
            catch { return p; }
        }
    }
}
