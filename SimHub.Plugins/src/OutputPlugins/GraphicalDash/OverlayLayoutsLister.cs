using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Finds the saved overlay layouts: one JSON file each in LayoutsFolder.
    /// </summary>
    public static class OverlayLayoutsLister
    {
        public static string LayoutsFolder { get; set; } = "OverlayLayouts";

        /// <summary>
        /// The layouts by file name; a file that can't be read is logged and skipped.
        /// </summary>
        public static List<OverlayLayout> GetLayouts()
        {
            var result = new List<OverlayLayout>();
            if (!Directory.Exists(LayoutsFolder))
                return result;
            foreach (var file in Directory.GetFiles(LayoutsFolder, "*.json").OrderBy(i => i, StringComparer.InvariantCultureIgnoreCase))
            {
                try
                {
                    result.Add(OverlayLayout.Load(file));
                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Could not read overlay layout " + file + " : " + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// A file name in LayoutsFolder from the title that no file holds yet.
        /// </summary>
        internal static string GetNewFileName(string title)
        {
            var name = string.Join("_", (string.IsNullOrWhiteSpace(title) ? "Layout" : title).Split(Path.GetInvalidFileNameChars()));
            var file = Path.Combine(LayoutsFolder, name + ".json");
            for (int i = 2; File.Exists(file); i++)
                file = Path.Combine(LayoutsFolder, name + " (" + i + ").json");
            return file;
        }
    }
}
