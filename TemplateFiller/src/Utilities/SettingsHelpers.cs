/*
 * Loads and saves ApplicationSettings as a JSON file in a fixed folder under the user's Personal
 * folder.
 */
using System;
using System.IO;
using System.Windows;
using TaltaZa;

namespace TemplateFiller.Utilities
{
    internal class SettingsHelpers
    {
        public static string GetSettingsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "SimHub",
                "arduinosetupsettings.json");
        }

        /// <summary>
        /// Never throws: a null result or any failure, such as a missing file or bad JSON, yields a
        /// new default ApplicationSettings.
        /// </summary>
        public static ApplicationSettings LoadSettings()
        {
            try
            {
                var parameters = JsonExtensions.FromJsonFile<ApplicationSettings>(GetSettingsPath());
                return parameters ?? new ApplicationSettings();
            }
            catch (Exception)
            {
                return new ApplicationSettings();
            }
        }

        /// <summary>
        /// Failures are reported in a message box instead of being thrown, so callers continue as
        /// if saving succeeded.
        /// </summary>
        public static void SaveSettings(ApplicationSettings settings)
        {
            try
            {
                JsonExtensions.ToJsonFile(settings, GetSettingsPath(), false);
            }
            catch (Exception e)
            {
                MessageBox.Show("Cound not save settings "+e.Message);
            }
        }
    }
}
