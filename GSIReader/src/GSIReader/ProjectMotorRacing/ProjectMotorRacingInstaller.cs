/*
 * Points Project Motor Racing's UDP telemetry output at this machine by editing every savegame
 * Settings.xml the game keeps under Documents. GetConfigfilePath supplies the file list.
 * ConfigureGame parses each file, sets four UDP parameters and writes it back through SafeSave.
 * GetInstallStatus reads the same files through SafeLoadUnlocked and compares the same four
 * values. Reading turns closing table tags that carry attributes into a bare </table> so
 * XDocument.Parse accepts them, and SafeSave puts name and type attributes back on every </table>,
 * so the two steps work as a pair.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GSIReader.ProjectMotorRacing
{

    public class ProjectMotorRacingInstaller : GameInstallManagerBase, IGameInstallManager
    {
        public Task<bool> ConfigureGame()
        {
            var paths = GetConfigfilePath().ToList();
            bool configured = false;
            foreach (var configFilePath in paths)
            {
                if (File.Exists(configFilePath))
                {
                    string xmlRaw = File.ReadAllText(configFilePath);

                    // Fix broken <table ...> closing tags
                    xmlRaw = Regex.Replace(xmlRaw, "</table[^>]*>", "</table>", RegexOptions.IgnoreCase);

                    // Malformed XML makes Parse throw, and nothing here catches it, so the
                    // exception reaches the caller and any remaining files are left unchanged.
                    var configDoc = XDocument.Parse(xmlRaw);

                    // Enabled is written as "2", but GetInstallStatus also accepts "true" as
                    // already configured.
                    SetParamValue(configDoc, "SettingsPreferencesUDPEnabled", "2", "number");
                    SetParamValue(configDoc, "SettingsPreferencesUDPPort", UDPPort.ToString(), "string");
                    SetParamValue(configDoc, "SettingsPreferencesUDPFrequency", "4", "number");
                    SetParamValue(configDoc, "SettingsPreferencesUDPHost", "127.0.0.1", "string");

                    SafeSave(configDoc, configFilePath);

                    // Every existing settings file is rewritten, one per savegame folder.
                    configured = true;
                }
            }
            // The result is true if at least one settings file existed, and false when none were
            // found; all the work runs synchronously.
            return Task.FromResult(configured);
        }

        /// <summary>
        /// FileShare.ReadWrite lets the read succeed while the game still has the file open for
        /// writing.
        /// </summary>
        public static XDocument SafeLoadUnlocked(string path)
        {
            using (var fs = new FileStream(path,
                                           FileMode.Open,
                                           FileAccess.Read,
                                           FileShare.ReadWrite))
            using (var sr = new StreamReader(fs))
            {
                string raw = sr.ReadToEnd();
                var cleaned = Regex.Replace(raw, "</table[^>]*>", "</table>", RegexOptions.IgnoreCase);
                return XDocument.Parse(cleaned);
            }
        }

        /// <summary>
        /// The document is serialized to a string first, because XDocument cannot write attributes
        /// on an end tag; the text replace then adds them. Every &lt;/table&gt; gets
        /// name="Settings" no matter which table it closes.
        /// </summary>
        public static void SafeSave(XDocument doc, string path)
        {
            using (var sw = new StringWriter())
            {
                doc.Save(sw);
                string final = sw.ToString();

                // Add missing "name" attribute for the game.
                final = final.Replace(
                    "</table>",
                    "</table name=\"Settings\" type=\"table\">"
                );

                File.WriteAllText(path, final);
            }
        }


        /// <summary>
        /// The first file whose values differ returns NeedUpdate. Installed requires every file to
        /// match. NotInstalled means no file was found, and Unknown means an exception occurred and
        /// was logged.
        /// </summary>
        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                List<string> paths = GetConfigfilePath().ToList();
                foreach (var configFilePath in paths)
                {
                    if (File.Exists(configFilePath))
                    {
                        XDocument doc = SafeLoadUnlocked(configFilePath);

                        // Only the all-match branch reaches continue; a wrong enabled value or any
                        // other mismatch falls through to NeedUpdate.
                        if (Check(doc, "SettingsPreferencesUDPEnabled", "2") ||
                                Check(doc, "SettingsPreferencesUDPEnabled", "true"))
                            if (Check(doc, "SettingsPreferencesUDPPort", UDPPort.ToString()) &&
                                Check(doc, "SettingsPreferencesUDPFrequency", "4") &&
                                Check(doc, "SettingsPreferencesUDPHost", "127.0.0.1"))
                            {
                                continue;
                            }

                        return GameInstallStatus.NeedUpdate;
                    }
                }
                if (paths.Any())
                    return GameInstallStatus.Installed;
            }
            catch (Exception e)
            {
                SimHub.Logging.Current.Error(e.ToString());
                return GameInstallStatus.Unknown;
            }
            return GameInstallStatus.NotInstalled;
        }

        /// <summary>
        /// The comparison ignores case, so "TRUE" matches "true". A missing parameter or value
        /// attribute counts as a mismatch.
        /// </summary>
        private bool Check(XDocument doc, string paramName, string expectedValue)
        {
            var value = GetParamValue(doc, paramName);
            return value != null && value.Equals(expectedValue, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Searches every &lt;param&gt; element at any depth and takes the first one whose name
        /// matches.
        /// </summary>
        public static string GetParamValue(XDocument doc, string paramName)
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc));
            if (string.IsNullOrWhiteSpace(paramName)) throw new ArgumentNullException(nameof(paramName));

            // Find the <param> element with the matching name attribute
            var param = doc.Descendants("param")
                           .FirstOrDefault(x => (string)x.Attribute("name") == paramName);

            // If found, return the value attribute; otherwise null
            return param?.Attribute("value")?.Value;
        }

        /// <summary>
        /// If several params share the name, only the first is changed, and its type is overwritten
        /// as well. A new param is appended to the first &lt;parameters&gt; element.
        /// </summary>
        public static void SetParamValue(XDocument doc, string paramName, string value, string type = "string")
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc));
            if (string.IsNullOrWhiteSpace(paramName)) throw new ArgumentNullException(nameof(paramName));

            // Find the <param> element with the matching name attribute
            var param = doc.Descendants("param")
                           .FirstOrDefault(x => (string)x.Attribute("name") == paramName);

            if (param != null)
            {
                // Update existing value
                param.SetAttributeValue("value", value);
                param.SetAttributeValue("type", type);
            }
            else
            {
                // New parameter node, uses config format
                var newParam = new XElement("param",
                    new XAttribute("name", paramName),
                    new XAttribute("type", type),
                    new XAttribute("value", value)
                );

                var parameters = doc.Descendants("parameters").FirstOrDefault();
                // ConfigureGame does not catch this exception either, so a file without a
                // <parameters> element stops configuration.
                if (parameters == null)
                    throw new InvalidOperationException("No <parameters> element found.");

                parameters.Add(newParam);
            }
        }

        /// <summary>
        /// Results are yielded lazily and the list is empty when the folder is missing. Only direct
        /// subfolders named savegame plus digits count, such as savegame1 or savegame12; "savegame"
        /// alone and "savegame1_old" are skipped.
        /// </summary>
        private IEnumerable<string> GetConfigfilePath()
        {
            string myGamesPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                 @"My Games\ProjectMotorRacing"
            );

            if (Directory.Exists(myGamesPath))
            {
                foreach (var dir in Directory.GetDirectories(myGamesPath))
                {
                    string dirName = Path.GetFileName(dir);
                    if (Regex.IsMatch(dirName, @"^savegame[0-9]+$"))
                    {
                        string candidate = Path.Combine(dir, "Settings.xml");
                        if (File.Exists(candidate))
                            yield return candidate;
                    }
                }
            }
        }
    }
}
