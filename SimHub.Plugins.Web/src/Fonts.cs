/*
 * Builds Web\FontFaces.css, a set of CSS @font-face rules for the font files FontHelper reports,
 * and rebuilds it when FontHelper raises FontsChanged. The file's first line is a signature made
 * with GetMd5Hash from the joined file names plus "v31"; when it matches, nothing is regenerated.
 * Otherwise each file is read with WPF font APIs into FontInfo entries, one per non-simulated
 * typeface, which are grouped by family and CSS properties so each distinct family and style gets
 * one rule pointing at /Fonts/ and the file name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Win32;
using SimHub;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Web
{
    [DebuggerDisplay("FamilyName = {FamilyName}, FileName = {FileName}, Italic = {Italic}, Oblique = {Oblique}")]
    public class FontInfo
    {
        public int FontWeight { get; internal set; }

        public String FileName;
        public string FamilyName;
        public bool Italic;
        public bool Oblique;
        /// <summary>
        /// The result is also used as a grouping key. Example: weight 700 gives "font-weight:
        /// bold;", 300 gives "font-weight: 300;", 0 adds no weight line; Italic and Oblique each
        /// add a font-style line.
        /// </summary>
        public List<string> ToProps()
        {
            List<string> props = new List<string>();
            if (FontWeight == 700)
            {
                props.Add($"font-weight: bold;");
            }
            else if (FontWeight != 0)
            {
                props.Add($"font-weight: {FontWeight};");
            }
            if (Italic)
            {
                props.Add("font-style: italic;");
            }
            if (Oblique)
            {
                props.Add("font-style: oblique;");
            }
            return props;
        }
    }
    
    public static class FontsHelper
    {
        /// <summary>
        /// Runs on first access to the class, after which every FontsChanged event triggers a
        /// rebuild.
        /// </summary>
        static FontsHelper ()
        {
            FontHelper.FontsChanged += FontHelper_FontsChanged;
        }

        private static void FontHelper_FontsChanged(object sender, EventArgs e)
        {
            BuildFontFaces();
        }

        public static void BuildFontFaces ()
        {
            // Locking on the type keeps an event-driven rebuild and a direct call from writing the
            // file at the same time.
            lock (typeof(FontsHelper))
            {
                // Placeholders are filled with Replace, because string.Format would reject the
                // literal CSS braces.
                const string templateFontFace = @"
@font-face {
    font-display: block;
    font-family: ""{0}"";
    src: url('{1}');
    {2}
}
";

                List<string> fontFiles = FontHelper.GetFontFiles();
                // Only file names enter the hash, so a font replaced under the same name keeps the
                // signature; changing the suffix forces every install to regenerate.
                string fileSignature = "/* " + (string.Join("|", fontFiles.Select(i => Path.GetFileName(i))).GetMd5Hash()+"v31") + " */";
                if (File.Exists("Web\\FontFaces.css"))
                {
                    var firstLine = File.ReadLines("Web\\FontFaces.css").FirstOrDefault();
                    if (firstLine == fileSignature)
                    {
                        Logging.Current.Debug("Web font-faces up to date");
                        return;
                    }
                }

                List<FontInfo> preciseFonts = new List<FontInfo>();
                Logging.Current.Info($"Regenerating Web font-faces");
                foreach (string fontfile in fontFiles)
                {
                    // Each file is parsed on a pool task and waited on for up to five seconds; on
                    // timeout an error is logged and the loop moves on to the next file.
                    var task = Task.Run(() =>
                    {
                        try
                        {
                            string name = null;
                            var familyNames = Fonts.GetFontFamilies(new FileInfo(fontfile).FullName);

                            if (familyNames.Count > 0)
                            {
                                foreach (FontFamily t in familyNames)
                                {
                                    // The first family name listed becomes the CSS font-family.
                                    name = t.FamilyNames.First().Value;

                                    preciseFonts.AddRange(CreateFamilies(fontfile, name, t));
                                }
                            }
                            else
                            {
                                // Thrown only to reach the catch, so the file is logged as an
                                // error and skipped.
                                throw new Exception($@"No font families found");
                            }
                        }
                        catch (Exception e)
                        {
                            Logging.Current.Error("Error while processing font " + fontfile + " " + e.ToString());
                        }
                    });
                    // Wait returns false on timeout instead of throwing, hence the IsCompleted
                    // check.
                    task.Wait(5000);
                    if (!task.IsCompleted)
                    {
                        Logging.Current.Error("Timeout while processing font " + fontfile);
                    }
                }

                Logging.Current.Info($"Font-faces definitions extracted successfully");
                StringBuilder all = new StringBuilder();
                // Example: two files whose typefaces are both family "X" at weight 400 upright
                // give the same key, so only the first file's rule is written.
                foreach (var genGroup in preciseFonts.GroupBy(i => i.FamilyName))
                {
                    foreach (var group in genGroup.ToList().GroupBy(i => string.Join("|", i.ToProps())))
                    {
                        var first = group.First();
                        // Double quotes in the family name and apostrophes in the file name are
                        // escaped so the CSS strings stay closed.
                        all.Append(templateFontFace.Replace("{0}", first.FamilyName.Replace("\"","\\\""))
                                .Replace("{1}", "/Fonts/"+Path.GetFileName(first.FileName).Replace("'", "\\'"))
                                .Replace("{2}", string.Join("\r\n    ", first.ToProps())));
                    }
                }
                // The signature is written first, as the line the next run compares.
                File.WriteAllText("Web\\FontFaces.css", fileSignature + "\r\n" + all.ToString());
                Logging.Current.Info($"Font-faces updated successfully");
            }
        }

        /// <summary>
        /// Lazily yields one FontInfo per typeface, with the weight as an OpenType number, e.g.
        /// Bold as 700 and Normal as 400.
        /// </summary>
        private static IEnumerable<FontInfo> CreateFamilies(string fontfile, string familyName, FontFamily fontFamily)
        {
            var typefaces = fontFamily.GetTypefaces();

            foreach (var typeface in typefaces)
            {
                // only accept non-simulated fonts
                if (!typeface.IsBoldSimulated && !typeface.IsObliqueSimulated)
                {
                    yield return new FontInfo()
                    {
                        FamilyName = familyName,
                        Italic = typeface.Style == FontStyles.Italic,
                        Oblique = typeface.Style == FontStyles.Oblique,
                        FileName = fontfile,
                        FontWeight = typeface.Weight.ToOpenTypeWeight()
                    };

                }
            }
        }
    }
}
