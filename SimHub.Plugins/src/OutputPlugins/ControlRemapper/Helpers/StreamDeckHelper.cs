/*
 * Detects the Stream Deck application and its per-user plugin folder, launches bundled Stream Deck
 * plugin packages and reads plugin versions. Bundled packages are looked up under
 * _Addons/streamDeckPlugins relative to the current directory, with the plugin name's extension
 * replaced by .streamDeckPlugin. Installed plugins are looked up under the roaming application
 * data folder. Versions come from manifest.json in either place.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Text;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers
{
    internal class StreamDeckHelper
    {
        public static bool IsStreamDeckRunning()
        {
            // Running means a process named streamdeck is found.
            return FastProcessHelper.GetProcessByName("streamdeck") != null;
        }

        public static bool IsStreamDeckDetected()
        {
            // Detection only checks that the plugins folder exists, not that the application is
            // running.
            return Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elgato", "StreamDeck", "Plugins"));
        }

        internal static bool IsPluginInstalled(string pluginName)
        {
            // A plugin counts as installed when a folder with exactly that name exists in the
            // plugins folder.
            return Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elgato", "StreamDeck", "Plugins", pluginName));
        }

        internal static void InstallPlugin(string pluginName)
        {
            // ChangeExtension replaces or adds the extension: "x.sdPlugin" and "x" both give
            // "x.streamDeckPlugin".
            var sourceFilePath = Path.Combine("_Addons", "streamDeckPlugins", Path.ChangeExtension(pluginName, ".streamDeckPlugin"));

            try
            {
                // Starts the package file by its full path; any exception is swallowed, so a
                // missing file or failed launch goes unreported.
                System.Diagnostics.Process.Start(new FileInfo(sourceFilePath).FullName);
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Caches the bundled package version per plugin name for the process lifetime, null
        /// results included; under concurrent first calls GetOrAdd may run the factory more than
        /// once, but only one result is kept.
        /// </summary>
        private static ConcurrentDictionary<string, string> Versions = new ConcurrentDictionary<string, string>();

        internal static string GetCurrentPluginVersion(string pluginName)
        {
            return Versions.GetOrAdd(pluginName, k => GetCurrentPluginVersionInternal(pluginName));
        }

        private static string GetCurrentPluginVersionInternal(string pluginName)
        {
            try
            {
                // The package is read as a zip archive; entry.Name is the file name without
                // folders, so the first manifest.json at any depth is used.
                using (var zip = ZipFile.Open(Path.Combine("_Addons", "streamDeckPlugins", Path.ChangeExtension(pluginName, ".streamDeckPlugin")), ZipArchiveMode.Read))
                {
                    foreach (var entry in zip.Entries)
                    {
                        if (entry.Name == "manifest.json")
                        {
                            using (var stream = entry.Open())
                            {
                                using (var file = new MemoryStream())
                                {
                                    stream.CopyTo(file);
                                    file.Position = 0;
                                    // The entry is buffered and decoded as UTF-8 before JSON
                                    // parsing; a null manifest gives a null version.
                                    var fileContent = Encoding.UTF8.GetString(file.ToArray());
                                    var manifest = fileContent.FromJson<Manifest>(false);
                                    return manifest?.Version;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // A missing package, unreadable zip or bad JSON all give null, as does a package
                // without manifest.json.
                return null;
            }

            return null;
        }

        public class Manifest
        {
            public string Version { get; set; }
        }

        internal static string GetPluginVersion(string pluginName)
        {
            try
            {
                // Reads the manifest of the installed copy; null when the file is absent or cannot
                // be parsed.
                var manifestPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elgato", "StreamDeck", "Plugins", pluginName), "manifest.json");
                if (File.Exists(manifestPath))
                {
                    return manifestPath.FromJsonFile<Manifest>().Version;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }
    }
}
