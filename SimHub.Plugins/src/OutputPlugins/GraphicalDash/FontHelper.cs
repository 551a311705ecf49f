using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// The font files that dashboards may use: those of the DashFonts folder (the fonts
    /// DrawingFontHelper loads), and the event raised when they change.
    /// </summary>
    public static partial class FontHelper
    {
        public static event EventHandler FontsChanged;

        public static List<string> GetFontFiles()
        {
            if (!Directory.Exists("DashFonts"))
                return new List<string>();
            return Directory.GetFiles(new DirectoryInfo("DashFonts").FullName, "*.ttf").OrderBy(i => i).ToList();
        }
    }
}
