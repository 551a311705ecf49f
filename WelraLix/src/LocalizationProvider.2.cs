/*
 * Builds one Language per culture from the .resx files in a folder, makes English both the default
 * and the current language, and answers key lookups by falling back from the current language to
 * the default and then to the caller's text. Instance creates one shared provider on first use,
 * preferring the design-time folder when it exists. Static helpers read .resx files into
 * case-insensitive dictionaries and write dictionaries back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using PropertyChanged;
using System.Windows;

namespace WelraLix
{
    [AddINotifyPropertyChangedInterface]
    public class LocalizationProvider
    {
        public static string DesignLocalizationPath { get; set; } = @"..\..\SimHubWPF\Languages";
        public static string LocalizationPath { get; set; } = "Languages";

        public LocalizationProvider(string languageFolder = "Languages")
        {
            if (Directory.Exists(languageFolder))
            {
                var files      = Directory.GetFiles(languageFolder, "*.resx");
                // The culture comes from the last dotted part of the file name: "Strings.fr.resx"
                // gives fr, "Strings.resx" gives en, and an unknown suffix gives null. Two
                // CultureInfo objects with the same name compare equal, so "Strings.resx" and
                // "Strings.en.resx" fall into one group.
                var cultures   = files.GroupBy(i => GetCulture(i));
                foreach(var culture in cultures)
                {
                    if (culture.Key != null)
                    {
                        Languages.Add(new Language(culture.Key, culture.ToList(),ComputeStatistic));
                    }
                }

                // Without an "en" group, DefaultLanguage and CurrentLanguage stay null, and
                // GetValue then returns the caller's default for every key.
                LoadDefaultLanguage();

                if (DefaultLanguage != null)
                {
                    DefaultLanguage.IsDefault   = true;
                    CurrentLanguage = DefaultLanguage;
                }
            }
        }

        LanguageStatistics ComputeStatistic(Language language)
        {
            // Counts keys of the default language that the given language also has, even where its
            // text is empty; this runs when LanguageStatistics is first read.
            return new LanguageStatistics
            {
                TotalTranslations = DefaultLanguage.Resources.Count(),
                TranslatedCount = DefaultLanguage.Resources.Count(i => language.Resources.ContainsKey(i.Key)),
            };
        }

        CultureInfo GetCulture(string i)
        {
            var name = Path.GetFileNameWithoutExtension(i).Split('.');
            if (name.Length == 1)
            {
                return new CultureInfo("en");
            }

            try
            {
                return new CultureInfo(name.Last());
            }
            catch
            {
            }

            return null;
        }

        void LoadDefaultLanguage()
        {
            DefaultLanguage = Languages.FirstOrDefault(i => i.Code == "en");
        }

        public void SetLanguage(string cultureCode)
        {
            // An unknown code, such as "xx", selects the default language rather than keeping the
            // previous one.
            CurrentLanguage = Languages.FirstOrDefault(i => i.Code == cultureCode) ?? DefaultLanguage;
        }

        public List<Language> Languages { get; set; } = new List<Language>();

        public Language CurrentLanguage { get; set; }
        public Language DefaultLanguage { get; private set;}
        public event EventHandler<Language> LanguageChanged;

        /// <summary>
        /// The PropertyChanged weaver calls a method named On&lt;Property&gt;Changed when that
        /// property's value changes, so setting CurrentLanguage raises LanguageChanged with the new
        /// language.
        /// </summary>
        public void OnCurrentLanguageChanged()
        {
            LanguageChanged?.Invoke(this,CurrentLanguage);
        }

        private static readonly object padlock = new object();

        /// <summary>
        /// Evaluated once, when the type is initialized; true inside a XAML designer.
        /// </summary>
        private static bool DesignMode = System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject());

        private static LocalizationProvider instance;
        public static LocalizationProvider Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            // Both paths are relative to the current directory.
                            if (Directory.Exists(DesignLocalizationPath))
                            {
                                instance = new LocalizationProvider(DesignLocalizationPath);
                            }
                            else
                            {
                                instance = new LocalizationProvider(LocalizationPath);
                            }
                        }
                    }
                }

                return instance;
            }
        }

        public string GetValue(string key, string defaultValue, bool allowLocFileAdd = true)
        {
            if (DefaultLanguage == null)
            {
                return defaultValue;
            }

            if (DesignMode)
            {
                // Only the default language is rechecked, so edits to its files appear in the
                // designer without a restart.
                DefaultLanguage.CheckModifications();
            }

            // Example: for a key stored as "" in the current language and as "Save" in English,
            // this returns "Save"; an empty text in the default language is still returned as is.
            if (CurrentLanguage.TryGetValue(key, out string localized) && !string.IsNullOrEmpty(localized))
            {
                return localized;
            }

            if (DefaultLanguage.TryGetValue(key, out string value))
            {
                return value;
            }

            return defaultValue;
        }

        public static void WriteResX(string fileName, Dictionary<string,string> resources)
        {
            // The file is produced when the writer is disposed at the end of the using block.
            using (IResourceWriter resx = new ResXResourceWriter(fileName))
            {
                foreach(var resource in resources)
                {
                    resx.AddResource(resource.Key, resource.Value);
                }
            }
        }

        public static Dictionary<string,string> ReadResX(string fileName)
        {
            var ressources = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (IResourceReader resx = new ResXResourceReader(fileName))
                {
                    foreach(System.Collections.DictionaryEntry resource in resx)
                    {
                        // Non-string resource values become null.
                        ressources[resource.Key.ToString()] = resource.Value as string;
                    }
                }
            }
            catch (Exception)
            {
                // A file the reader rejects yields an empty dictionary only if the file is
                // completely empty; any other failure is rethrown.
                if (File.ReadAllText(fileName) == string.Empty)
                {
                    return ressources;
                }

                throw;
            }

            return ressources;
        }

        public static Dictionary<string,string> ReadResX(IEnumerable<string> files)
        {
            CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures|CultureTypes.SpecificCultures);
            var ressources = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
            
            foreach(var fileName in files)
            {
                foreach(var resource in ReadResX(fileName))
                {
                    // Keys merge case-insensitively and later files win, so "Save" in a second
                    // file replaces the value of "save" from the first.
                    ressources[resource.Key] = resource.Value;
                }
            }

            return ressources;
        }
    }
}
