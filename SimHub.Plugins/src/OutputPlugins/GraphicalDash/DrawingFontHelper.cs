/*
 * Resolves font names to System.Drawing font families for dashboard drawing. The table
 * FontFamilies is built once, when the type initializes: first from .ttf files in a DashFonts
 * folder relative to the working directory, then from installed system fonts. The first font
 * loaded wins on a name clash, so a bundled font shadows an installed one of the same name. Keys
 * are the text after the last '#'. A null or blank name returns DefaultFont, and the fallback
 * model built for a missing name also carries DefaultFont.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class DrawingFontModel
    {
        public string Name { get; set; }
        public System.Drawing.FontFamily Family { get; set; }
    }

    static class DrawingFontHelper
    {
        /// <summary>
        /// Each read of Families builds a new dictionary and rescans the disk and system fonts;
        /// this property captures that result once, so fonts added later are not seen.
        /// </summary>
        public static Dictionary<string, DrawingFontModel> FontFamilies { get; private set; } = Families;

        public static readonly System.Drawing.FontFamily DefaultFont = new System.Drawing.FontFamily("Segoe UI");

        public static System.Drawing.FontFamily FontFamilyFromName(string name)
        {
            if (name != null)
            {
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // For "Fonts#Roboto" the lookup key is "Roboto"; a name with no '#' is used
                    // whole.
                    return GetFontFamilyFromName(name.Split('#').Last());
                }
            }
            return DefaultFont;
        }

        private static Dictionary<string, DrawingFontModel> Families
        {
            get
            {
                var result = new Dictionary<string, DrawingFontModel>();
                if (Directory.Exists(@"DashFonts"))
                {
                    string dashPluginFontsFolder = @"DashFonts\";
                    AddFontsFromFolder(result, dashPluginFontsFolder);
                }


                foreach (var f in System.Drawing.FontFamily.Families.OrderBy(i => i.ToString()))
                {
                    try
                    {
                        // A system family that throws while it is read here is skipped, and the
                        // remaining families still load.
                        if (!result.ContainsKey(f.Name.Split('#').Last()))
                        {
                            result.Add(f.Name.Split('#').Last(), new DrawingFontModel() { Name = f.Name.Split('#').Last(), Family = f });
                        }
                    }
                    catch (Exception)
                    {
                        //nothing on some font reading issue with DrawingCases
                    }
                }

                return result;
            }
        }

        private static void AddFontsFromFolder(Dictionary<string, DrawingFontModel> result, string folder)
        {
            PrivateFontCollection fontCollection = new PrivateFontCollection();
            var fonts = Directory.GetFiles(new FileInfo(folder).FullName, "*.ttf");
            foreach (string font in fonts)
            {
                try
                {
                    // A file that fails to load is skipped, so the remaining .ttf files still
                    // load.
                    fontCollection.AddFontFile(font);
                }
                catch
                {
                   //nothing on some font reading issue with DrawingCases
                }
            }
            foreach (var f in fontCollection.Families.OrderBy(i => i.ToString()))
            {
                if (!result.ContainsKey(f.Name.Split('#').Last()))
                {
                    result.Add(f.Name.Split('#').Last(), new DrawingFontModel() { Name = f.Name.Split('#').Last(), Family = f });
                }
            }
        }

        internal static System.Drawing.FontFamily GetFontFamilyFromName(string fontName)
        {
            return FontFamilies.GetValueOrBuildDefault(fontName, () => { return new DrawingFontModel() { Family = DrawingFontHelper.DefaultFont }; }).Family;
        }
    }
}
