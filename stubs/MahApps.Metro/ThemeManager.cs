// Stand-in for MahApps.Metro's ThemeManager, AppTheme and Accent (outside library, not served): the theme and
// accent an application uses are read from the resource dictionaries merged into its resources, named by the
// file of the dictionary's source (".../Themes/BaseDark.xaml", ".../Accents/Blue.xaml").
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace MahApps.Metro
{
    public class AppTheme
    {
        public AppTheme(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Accent
    {
        public Accent(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class ThemeManager
    {
        /// <summary>
        /// The theme and accent whose dictionaries the application merges (the last merged wins); with no theme
        /// dictionary the light base theme, with no accent dictionary a null accent.
        /// </summary>
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app)
        {
            var sources = app.Resources.MergedDictionaries.Where(i => i.Source != null).Select(i => i.Source.OriginalString.Replace('\\', '/')).ToList();
            var theme = sources.LastOrDefault(i => i.IndexOf("/Themes/", StringComparison.OrdinalIgnoreCase) >= 0);
            var accent = sources.LastOrDefault(i => i.IndexOf("/Accents/", StringComparison.OrdinalIgnoreCase) >= 0);
            return Tuple.Create(new AppTheme(theme == null ? "BaseLight" : Path.GetFileNameWithoutExtension(theme)),
                accent == null ? null : new Accent(Path.GetFileNameWithoutExtension(accent)));
        }

        /// <summary>
        /// Gives one window its own theme (kept in its resources under "MahApps.AppTheme", which
        /// DetectAppStyle of the application leaves aside).
        /// </summary>
        public static void ChangeAppTheme(Window window, string themeName)
        {
            window.Resources["MahApps.AppTheme"] = new AppTheme(themeName);
        }
    }
}
