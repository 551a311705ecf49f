/*
 * Reads and writes the irsdkUTF8SessionStr setting in the [Misc] section of iRacing's app.ini,
 * which picks ISO-8859-1 or UTF-8 session strings. Reads scan the lines with GetValue, treating a
 * missing setting or "0" as ISO-8859-1 and "1" as UTF-8. Writes patch the lines with SetValue,
 * write a temporary copy, read it back to check the value, then swap it in with File.Replace and
 * keep a backup. Failures are logged and returned as an error string rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static SimHub.Logging;

namespace IRacingReader
{
    public enum IRacingSessionEncodingMode
    {
        Iso88591 = 0,
        Utf8 = 1
    }

    public sealed class IRacingSessionEncodingConfiguration
    {
        private const string SectionName = "Misc";
        private const string SettingName = "irsdkUTF8SessionStr";

        private readonly string appIniPath;

        /// <summary>
        /// With no path given, uses iRacing\app.ini under the user's Personal (Documents) folder.
        /// </summary>
        public IRacingSessionEncodingConfiguration(string appIniPath = null)
        {
            this.appIniPath = appIniPath ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "iRacing",
                "app.ini");
        }

        public bool IsAvailable => File.Exists(appIniPath);

        public IRacingSessionEncodingMode? GetMode()
        {
            IRacingSessionEncodingMode mode;
            string error;
            // Collapses every failure, whether a missing file, an unreadable file or an invalid
            // value, into null and drops the message.
            return TryGetMode(out mode, out error) ? mode : null;
        }

        public bool TryGetMode(out IRacingSessionEncodingMode mode, out string error)
        {
            // Mode is set before any return, so callers see ISO-8859-1 even when the result is
            // false; only the bool says whether it is real.
            mode = IRacingSessionEncodingMode.Iso88591;
            error = null;

            if (!IsAvailable)
            {
                error = "iRacing app.ini was not found.";
                return false;
            }

            try
            {
                var value = GetValue(File.ReadAllLines(appIniPath));
                // An absent setting counts as ISO-8859-1, the same as an explicit "0".
                if (value == null || value == "0")
                {
                    mode = IRacingSessionEncodingMode.Iso88591;
                    return true;
                }

                if (value == "1")
                {
                    mode = IRacingSessionEncodingMode.Utf8;
                    return true;
                }

                // Any other value, such as "2", fails here; a later TrySetMode overwrites that
                // line and so repairs it.
                error = "irsdkUTF8SessionStr has an invalid value. Select a mode to repair it.";
                return false;
            }
            catch (Exception ex)
            {
                Current.Error(ex);
                error = "iRacing app.ini could not be read. It may be locked or inaccessible.";
                return false;
            }
        }

        public bool SetMode(IRacingSessionEncodingMode mode)
        {
            string error;
            return TrySetMode(mode, out error);
        }

        public bool TrySetMode(IRacingSessionEncodingMode mode, out string error)
        {
            error = null;
            // Tracks the temp file so the finally block can delete it; it is cleared once
            // File.Replace has consumed it.
            string tempPath = null;

            try
            {
                if (!IsAvailable)
                {
                    error = "iRacing app.ini was not found. Run iRacing once before changing this setting.";
                    return false;
                }

                var lines = File.ReadAllLines(appIniPath).ToList();
                var value = mode == IRacingSessionEncodingMode.Utf8 ? "1" : "0";
                SetValue(lines, value);

                // A unique name in the same folder as app.ini avoids clashing with any leftover
                // temp file.
                tempPath = appIniPath + "." + Guid.NewGuid().ToString("N") + ".simhubtmp";
                File.WriteAllLines(tempPath, lines, new UTF8Encoding(false));

                // Reading the temp file back confirms that SetValue produced a line GetValue
                // parses to the intended value before the real file is touched.
                if (GetValue(File.ReadAllLines(tempPath)) != value)
                {
                    throw new InvalidDataException("The temporary iRacing configuration could not be validated.");
                }

                // The previous app.ini is kept as app.ini.simhubbak; the last argument ignores
                // metadata merge errors.
                File.Replace(tempPath, appIniPath, appIniPath + ".simhubbak", true);
                tempPath = null;
                return true;
            }
            catch (Exception ex)
            {
                Current.Error(ex);
                error = "iRacing app.ini could not be updated. It may be locked, inaccessible, or invalid.";
                return false;
            }
            finally
            {
                if (tempPath != null)
                {
                    try { File.Delete(tempPath); } catch { }
                }
            }
        }

        /// <summary>
        /// Returns the value from the first matching setting line in any [Misc] section, with
        /// section names matched ignoring case, or null if there is none.
        /// </summary>
        private static string GetValue(IEnumerable<string> lines)
        {
            var inSection = false;
            foreach (var rawLine in lines)
            {
                var line = rawLine.Trim();
                if (IsSection(line))
                {
                    inSection = IsExpectedSection(line);
                    continue;
                }

                string value;
                if (inSection && TryGetValue(line, out value)) return value;
            }

            return null;
        }

        /// <summary>
        /// Only the first [Misc] section is edited, because the loop stops at the next header after
        /// it, and the last setting line inside that section is the one replaced. A missing setting
        /// is inserted just before the next header; a missing section is appended at the end of the
        /// file.
        /// </summary>
        private static void SetValue(List<string> lines, string value)
        {
            var sectionIndex = -1;
            var sectionEnd = lines.Count;
            var settingIndex = -1;

            for (var i = 0; i < lines.Count; i++)
            {
                var line = lines[i].Trim();
                if (IsSection(line))
                {
                    if (sectionIndex != -1)
                    {
                        sectionEnd = i;
                        break;
                    }

                    if (IsExpectedSection(line)) sectionIndex = i;
                    continue;
                }

                if (sectionIndex == -1 || !IsSetting(line)) continue;
                settingIndex = i;
            }

            // The trailing ; comment is stripped again by TryGetValue when reading.
            var newLine = $"{SettingName}={value} ; 0=iso-8859-1, 1=utf8";
            if (settingIndex != -1)
            {
                lines[settingIndex] = newLine;
                return;
            }

            if (sectionIndex != -1)
            {
                lines.Insert(sectionEnd, newLine);
                return;
            }

            // Example: a file ending in "x=1" gets a blank line, then "[Misc]", then the setting.
            if (lines.Count > 0 && !string.IsNullOrWhiteSpace(lines[lines.Count - 1]))
            {
                lines.Add(string.Empty);
            }
            lines.Add($"[{SectionName}]");
            lines.Add(newLine);
        }

        private static bool TryGetValue(string line, out string value)
        {
            value = null;
            if (!IsSetting(line)) return false;

            // IsSetting has already confirmed that '=' follows the name, so delimiter is found.
            // Example: "irsdkUTF8SessionStr = 1 ; note" yields "1".
            var delimiter = line.IndexOf('=');
            var comment = line.IndexOf(';', delimiter + 1);
            value = line.Substring(delimiter + 1, (comment == -1 ? line.Length : comment) - delimiter - 1).Trim();
            return true;
        }

        private static bool IsSetting(string line)
        {
            // The name matches ignoring case and may have spaces before '='. So
            // "IRSDKUTF8SESSIONSTR =0" counts, but a longer name such as irsdkUTF8SessionStrX does
            // not.
            return line.StartsWith(SettingName, StringComparison.OrdinalIgnoreCase)
                && line.Substring(SettingName.Length).TrimStart().StartsWith("=", StringComparison.Ordinal);
        }

        /// <summary>
        /// A header needs at least three characters, so "[]" is not treated as a section.
        /// </summary>
        private static bool IsSection(string line) => line.Length > 2 && line[0] == '[' && line[line.Length - 1] == ']';

        private static bool IsExpectedSection(string line) => string.Equals(line, "[" + SectionName + "]", StringComparison.OrdinalIgnoreCase);
    }
}
