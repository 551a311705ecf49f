// Written for the web part: the theme name that the web pages (remapper, motion) take in place of
// their "#theme#" marker; no file declared it.
using System.Windows;
using MahApps.Metro;

namespace SimHub.Plugins
{
    public static partial class Configuration
    {
        /// <summary>
        /// The application's current theme ("BaseDark", "BaseLight"), read on the UI thread; the light base
        /// theme when no application runs.
        /// </summary>
        public static string CurrentTheme()
        {
            var app = Application.Current;
            if (app == null)
            {
                return "BaseLight";
            }
            return app.Dispatcher.Invoke(() => ThemeManager.DetectAppStyle(app).Item1.Name);
        }
    }
}
