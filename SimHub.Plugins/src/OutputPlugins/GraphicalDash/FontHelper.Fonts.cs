using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// The WPF fonts the dashboards name: the bundled ones of the DashFonts folder first, then the
    /// system ones (the WPF side of DrawingFontHelper).
    /// </summary>
    public static partial class FontHelper
    {
        public static readonly FontFamily DefaultFont = new FontFamily("Segoe UI");

        private static Dictionary<string, FontModel> fontFamilies;

        public static Dictionary<string, FontModel> FontFamilies => fontFamilies ??= LoadFamilies();

        private static Dictionary<string, FontModel> LoadFamilies()
        {
            var result = new Dictionary<string, FontModel>();
            var bundled = Directory.Exists("DashFonts") ? Fonts.GetFontFamilies(new DirectoryInfo("DashFonts").FullName + Path.DirectorySeparatorChar) : Enumerable.Empty<FontFamily>();
            foreach (var family in bundled.Concat(Fonts.SystemFontFamilies))
            {
                var name = family.Source.Split('#').Last();
                if (!result.ContainsKey(name))
                    result.Add(name, new FontModel { Name = name, Family = family });
            }
            return result;
        }

        /// <summary>
        /// The family of that name (the text after a "#" of a bundled font's name); Segoe UI when unknown.
        /// </summary>
        internal static FontFamily GetFontFamilyFromName(string fontName)
        {
            return !string.IsNullOrWhiteSpace(fontName) && FontFamilies.TryGetValue(fontName.Split('#').Last(), out var font) ? font.Family : DefaultFont;
        }
    }
}
