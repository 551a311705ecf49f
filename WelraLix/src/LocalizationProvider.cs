/*
 * Loads .resx translation files from a language folder into Language objects, keeps an English
 * default language and a current language, and answers text lookups with fallbacks. Constructing
 * the provider, normally through the lazily created Instance, calls LoadLanguages. That method
 * groups the files by culture, picks English as the default and restores the previously current
 * language by code. GetValue tries the current language, then an optional preheated machine
 * translation of the English text, then the English value, then the caller's text. Changing the
 * current language, the auto-translation flag or a single entry raises LanguageChanged so
 * consumers can re-read their strings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System;
using System.Resources;

/// To use in application instanciate the LocalizationProvider singleton :
/// var localizationProvider = LocalizationProvider.Instance;
/// to set the localisation file path use the LocalizationProvider.LocalizationPath static value.
/// To set default language uses its CultureCode like 'fr' for french :
/// localizationProvider.SetLanguage(cultureCode);
/// localized values are get vith
/// localizationProvider.GetValue(localizationKey, defaultString)



namespace WelraLix
{
    public class LocalizationProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Instance checks this relative folder first and, when it exists, loads from it instead of
        /// LocalizationPath.
        /// </summary>
        public static string DesignLocalizationPath { get; set; } = @"..\..\SimHubWPF\Languages";
        public static string LocalizationPath { get; set; } = @"Languages";
        /// <summary>
        /// Fixed at construction; each LoadLanguages call rescans this folder.
        /// </summary>
        public string LanguageFolder { get; }

        // Localization
        private static readonly object padlock = new object();
        private static LocalizationProvider instance;
        private ITranslationService translationService;
        public ITranslationService TranslationService
        {
            get { return translationService; }
            set
            {
                if (Equals(translationService, value))
                    return;
                translationService = value;
                OnPropertyChanged(nameof(TranslationService));
            }
        }

        /// <summary>
        /// Rescans the folder on the singleton, then raises LanguageChanged explicitly. The
        /// CurrentLanguage setter raises it only when the new object is not equal to the old one.
        /// </summary>
        public static void Reload()
        {
            Instance.LoadLanguages();
            Instance.OnCurrentLanguageChanged();
        }

        /// <summary>
        /// Returns the English value for the key, or null when no default language was loaded or
        /// the key is absent.
        /// </summary>
        public string GetDefaultLanguageValue(string key)
        {
            if (DefaultLanguage == null) return null;
            else if (DefaultLanguage.TryGetValue(key, out var value))
                return value.Value;

            return null;
        }

        // defaultValue is used as regular English value (fr if a french value is not found for example)
        // must not be used for dynamic changed values like 'Original led (@ledcount Leds)')
        // use localisation key instead (like a resource file string variable)
        public string GetValue(string key, string defaultValue, bool allowLocFileAdd = true)
        {
            // Without an English language nothing usable was loaded, so the caller's text is
            // returned. A current-language value is used only when it is non-empty, so blank
            // translations fall through to the fallbacks.
            if (DefaultLanguage == null) return defaultValue;
            else if (CurrentLanguage.TryGetValue(key, out var currentValue) && !string.IsNullOrEmpty(currentValue.Value))
                return currentValue.Value;

            // The English value replaces defaultValue only when it is not null, so an empty
            // English value "" is returned as "" rather than defaultValue.
            var potentialFallback = defaultValue;

            Entry fallbackValue = null;
            if (DefaultLanguage.TryGetValue(key, out fallbackValue) && fallbackValue != null)
            {
                potentialFallback = fallbackValue.Value ?? defaultValue;
            }

            // Automatically translated
            if (AllowAutoTranslation
                && !CurrentLanguage.IsDefault
                && TranslationService != null
                && fallbackValue != null
                && !string.IsNullOrEmpty(fallbackValue.Value)
                && TranslationService.TryTranslateFromPreheated(CurrentLanguage.Culture, fallbackValue.Value, out var translatedValue))
            {
                // Reached only when auto translation is on, the current language is not the
                // default, a service is set and the English value is non-empty. The service is
                // asked for a preheated translation of the English text into the current culture.
                // When it reports false, the English value or defaultValue is returned instead.
                return translatedValue;
            }

            return potentialFallback;
        }

        /// <summary>
        /// Adds each pair as a string resource. Disposing the writer at the end of the using block
        /// generates the .resx content in fileName.
        /// </summary>
        public static void WriteResX(string fileName, Dictionary<string, string> resources)
        {
            using (IResourceWriter resourceWriter = new ResXResourceWriter(fileName))
            {
                foreach (var entry in resources)
                {
                    resourceWriter.AddResource(entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// Reads one .resx file into a case-insensitive dictionary, using the diff-aware wrapper
        /// when acceptDiffs is set. The first entry for a key wins, so a later "Title" after
        /// "title" is ignored.
        /// </summary>
        public static Dictionary<string, Entry> ReadResX(string fileName, bool acceptDiffs)
        {
            var result = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

            try
            {
                var wrapper = acceptDiffs ? (IResXWrapper)new ResXDiffWrapper(fileName) : new ResXWrapper(fileName);
                foreach (var entry in wrapper.Entries)
                {
                    if (!result.ContainsKey(entry.Key))
                        result[entry.Key] = entry.Value;
                }
            }
            catch (Exception)
            {
                //happens in rare occasion, seems to randomly appears when using wpf.. i don't know why..
                if (File.ReadAllText(fileName) == string.Empty)
                {
                    // When reading throws and the file's text is empty, an empty dictionary is
                    // returned. Any other failure is rethrown with its original stack.
                    return result; //an empty file is not an error
                }

                throw; //re-throw
            }

            return result;
        }

        /// <summary>
        /// Merges several files into one dictionary. The file whose base name is SimHub is sorted
        /// last and the rest alphabetically. Since later files overwrite earlier keys, SimHub's
        /// entries win any clash. For example, files Beta, SimHub and Alpha are read as Alpha,
        /// Beta, SimHub.
        /// </summary>
        public static Dictionary<string, Entry> ReadResX(IEnumerable<ParsedResxFile> files, bool acceptDiffs)
        {
            var myList = files.OrderBy(f => string.Equals(f.BaseName, "SimHub", StringComparison.OrdinalIgnoreCase) ? 1 : 0)
                              .ThenBy(f => f.BaseName, StringComparer.OrdinalIgnoreCase)
                              .ToList();

            var results = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

            foreach (var file in myList)
            {
                var entries = ReadResX(file.FileName, acceptDiffs);

                foreach (var kv in entries)
                {
                    results[kv.Key] = kv.Value;
                }
            }

            return results;
        }

        #region Events

        /// <summary>
        /// Raised with the current language on a language switch, an auto-translation toggle,
        /// Reload and TryUpdate; TryUpdate also passes the changed key.
        /// </summary>
        public event EventHandler<LangageChangedEventArgs> LanguageChanged;

        public void OnCurrentLanguageChanged()
        {
            LanguageChanged?.Invoke(this, new LangageChangedEventArgs(CurrentLanguage));
        }

        /// <summary>
        /// Raises the same event as a language switch because the flag changes what GetValue
        /// returns for non-default languages.
        /// </summary>
        public void OnAllowAutoTranslationChanged()
        {
            LanguageChanged?.Invoke(this, new LangageChangedEventArgs(CurrentLanguage));
        }

        #endregion

        #region Properties

        private bool allowAutoTranslation;
        public bool AllowAutoTranslation
        {
            get { return allowAutoTranslation; }
            set
            {
                if (allowAutoTranslation == value)
                    return;

                allowAutoTranslation = value;
                // LanguageChanged fires before PropertyChanged, and the field is already updated,
                // so handlers re-reading text see the new setting.
                OnAllowAutoTranslationChanged();
                OnPropertyChanged(nameof(AllowAutoTranslation));
            }
        }

        #endregion

        #region Singleton

        private static bool DesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());

        /// <summary>
        /// Double-checked locking: the outer null test avoids locking once the instance exists, and
        /// the inner one stops two threads from both constructing it. The folder is chosen on first
        /// access, so LocalizationPath must be set before then.
        /// </summary>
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

        #endregion Singleton

        /// <summary>
        /// Loads immediately. If the folder is missing, Languages stays empty and DefaultLanguage
        /// and CurrentLanguage stay null, so GetValue returns the caller's text.
        /// </summary>
        public LocalizationProvider(string languageFolder = "Languages")
        {
            LanguageFolder = languageFolder;
            LoadLanguages();
        }

        #region Library specific logic

        /// <summary>
        /// Rebuilds Languages from the folder. Diff files are skipped, and files that fail to parse
        /// or that CultureHelper flags as invalid English are dropped. A base name is kept only if
        /// it has an en-culture file whose name without extension equals the base name. The
        /// survivors are regrouped by culture with English first. A culture becomes a Language only
        /// if its group includes a SimHub file.
        /// </summary>
        public void LoadLanguages()
        {
            var oldCurrent = CurrentLanguage;

            var langFldr = this.LanguageFolder;
            if (Directory.Exists(langFldr))
            {
                // A new list is assigned each time, so the setter's reference comparison always
                // raises PropertyChanged and no earlier Language object is reused.
                Languages = new List<Language>();

                foreach (var group in Directory.GetFiles(langFldr, "*.resx")
                                           .Where(i => !i.EndsWith(".diff.resx", StringComparison.InvariantCultureIgnoreCase))
                                           .Select(CultureHelper.ParseResxFile)
                                           .Where(f => f != null && !CultureHelper.IsInvalidEnglish(f))
                                           .GroupBy(f => f.BaseName, StringComparer.OrdinalIgnoreCase)
                                           .Where(g => g.Any(f => f.Culture.Name.Equals("en", StringComparison.OrdinalIgnoreCase)
                                                                && Path.GetFileNameWithoutExtension(f.FileName).Equals(f.BaseName, StringComparison.OrdinalIgnoreCase)))
                                           .SelectMany(g => g)
                                           .ToList()
                                           .GroupBy(f => f.Culture)
                                           .OrderBy(i => i.Key.Name.Equals("en", StringComparison.OrdinalIgnoreCase) ? 0 : 1)) // english first
                {
                    if (group.Key != null)
                    {
                        if (group.Any(i => i.BaseName.Equals("SimHub", StringComparison.OrdinalIgnoreCase)))
                        {
                            // ComputeStatistic is passed rather than called here. It reads
                            // DefaultLanguage, which is only assigned after this loop.
                            Languages.Add(new Language(group.Key, group.ToList(), ComputeStatistic));
                        }
                    }
                }

                // Marking IsDefault makes GetValue skip auto translation while English is current.
                LoadDefaultLanguage();
                if (DefaultLanguage != null)
                    DefaultLanguage.IsDefault = true;

                // Keeps the previous choice across a reload by matching the culture code, and
                // falls back to English when that code no longer exists.
                if (oldCurrent != null)
                {
                    CurrentLanguage = Languages.FirstOrDefault(i => i.Code == oldCurrent.Code) ?? DefaultLanguage;
                }
                else
                {
                    CurrentLanguage = DefaultLanguage;
                }
            }
        }

        /// <summary>
        /// Counts over the English keys: the total, how many this language has, and how many of
        /// those are valid. DefaultLanguage must be set when this runs. A present entry is valid
        /// when neither side has metadata, or only the translation has it. When both have it, a set
        /// TranslatedFrom must equal the current English text; without TranslatedFrom, the two
        /// versions must be equal. Example: English "Save" with metadata and a translation whose
        /// TranslatedFrom is "Save file" counts as translated but not valid.
        /// </summary>
        private LanguageStatistics ComputeStatistic(Language language)
        {
            return new LanguageStatistics()
            {
                TotalTranslations = DefaultLanguage.Resources.Count(),
                TranslatedCount = DefaultLanguage.Resources
                            .Count(i => language.Resources.ContainsKey(i.Key)),
                TranslatedAndValidCount = DefaultLanguage.Resources
                            .Count(i =>
                            {
                                if (!language.Resources.TryGetValue(i.Key, out var value))
                                {
                                    return false;
                                }

                                var source = i.Value;
                                var hasSourceMeta = source.Meta != null;
                                var hasTargetMeta = value.Meta != null;

                                if (!hasSourceMeta && !hasTargetMeta)
                                {
                                    // Assume valid
                                    return true;
                                }

                                if (hasSourceMeta && !hasTargetMeta)
                                {
                                    // English carries metadata but the translation has none, so it
                                    // is counted as not valid.
                                    return false;
                                }

                                if (!hasSourceMeta && hasTargetMeta)
                                {
                                    return true;
                                }
                                // Both have meta

                                if (value.Meta.TranslatedFrom != null)
                                {
                                    // Compared against the present English text, so any edit to
                                    // the English value since then marks the translation as not
                                    // valid.
                                    if (value.Meta.TranslatedFrom != source.Value)
                                    {
                                        return false;
                                    }

                                    return true;
                                }
                                else
                                {
                                    if (value.Meta.Version == source.Meta.Version)
                                    {
                                        return true;
                                    }

                                    return false;
                                }
                            })
            };
        }

        // open the "en" culture .resx file which is the reference one
        private void LoadDefaultLanguage()
        {
            // Matches the code "en" exactly. When no English language was built, DefaultLanguage
            // becomes null and lookups return the caller's text.
            DefaultLanguage = Languages?.FirstOrDefault(i => i.Code == "en");
        }

        // used when selecting a language from GUI
        public void SetLanguage(string cultureCode)
        {
            // An unknown code selects the default language instead of failing.
            var targetLanguage = Languages?.FirstOrDefault(i => i.Code == cultureCode);
            if (targetLanguage == null) targetLanguage = DefaultLanguage;
           
            CurrentLanguage = targetLanguage;
        }

        #endregion

        #region Properties

        private List<Language> languages = new List<Language>();
        public List<Language> Languages
        {
            get { return languages; }
            set
            {
                if (Equals(languages, value))
                    return;
                languages = value;
                OnPropertyChanged(nameof(Languages));
            }
        }


        private Language currentLanguage;
        public Language CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                // Setting an equal object raises nothing. Otherwise LanguageChanged fires before
                // PropertyChanged.
                if (Equals(currentLanguage, value))
                    return;
                currentLanguage = value;
                OnCurrentLanguageChanged();
                OnPropertyChanged(nameof(CurrentLanguage));
            }
        }

        private Language defaultLanguage;
        public Language DefaultLanguage
        {
            get { return defaultLanguage; }
            private set
            {
                if (Equals(defaultLanguage, value))
                    return;
                defaultLanguage = value;
                OnPropertyChanged(nameof(DefaultLanguage));
            }
        }

        #endregion Properties

        /// <summary>
        /// Unknown codes are ignored. The event carries the current language even when another
        /// language was updated, along with the changed key.
        /// </summary>
        public void TryUpdate(string targetLanguageCode, string localizationKey, Entry value)
        {
            var targetLanguage = Languages.FirstOrDefault(i => i.Code == targetLanguageCode);
            if (targetLanguage != null)
            {
                targetLanguage.TryUpdate(localizationKey, value);
                LanguageChanged?.Invoke(this, new LangageChangedEventArgs(CurrentLanguage, localizationKey));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
