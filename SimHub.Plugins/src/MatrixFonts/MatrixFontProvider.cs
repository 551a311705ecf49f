/*
 * Loads every *.matrixfontv2 file from the MatrixFonts directory, resolved against the current
 * directory, on first use and serves lookups by name or by gear glyph size. Keys are lower-cased
 * file names without extension, so GetFont matches names case-insensitively.
 */
using TaltaZa.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimHub.Plugins.MatrixFonts
{
    public static class MatrixFontProvider
    {
        static Dictionary<string, MatrixFont> Fonts;

        public static IEnumerable<MatrixFont> GetGearFonts()
        {
            LoadFonts();
            return Fonts.Where(i => i.Value.IsGearFont).Select(i => i.Value);
            
        }

        private static void LoadFonts()
        {

            // The cache is filled once and assigned only after the loop finishes. If GetFiles
            // throws, Fonts stays null and the next call tries again.
            if (Fonts == null)
            {
                Dictionary<string, MatrixFont> newFonts = new Dictionary<string, MatrixFont>();
                string[] files = Directory.GetFiles("MatrixFonts", "*.matrixfontv2");
                foreach (string file in files)
                {
                    try
                    {
                        // A file that fails to load is logged and skipped, and the remaining files
                        // still load.
                        newFonts.Add(Path.GetFileNameWithoutExtension(file).ToLower(), MatrixFont.LoadFromFile(file));
                    }
                    catch (Exception ex)
                    {
                        Logging.Current.Error("Error while loading matrix font " + file + " :" + ex.ToString());
                    }
                }
                Fonts = newFonts;
            }
        }

        internal static MatrixFont GetFont(string fontName)
        {
            LoadFonts();
            return Fonts.GetValueOrDefault(fontName.ToLower());

        }

        internal static IEnumerable<MatrixFont> GetGearFonts(int width,int height)
        {
            LoadFonts();
            return Fonts.Where(i => i.Value.IsGearFont && i.Value.GearWidth == width && i.Value.GearHeigth == height).Select(i => i.Value);

        }
    }
}
