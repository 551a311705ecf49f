/*
 * Represents one culture's translations, merged from its .resx files into a case-insensitive
 * key/text dictionary that is loaded on first access to Resources. CheckModifications compares the
 * newest write time of the source files with the one stored at load time and reloads the files
 * when the two differ. Statistics come from a delegate supplied by the caller and are computed
 * once, then cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WelraLix
{
    public class Language
    {
        public LanguageStatistics LanguageStatistics => languageStatistics = languageStatistics ?? ComputeStatistic(this);

        public Language(CultureInfo culture, List<string> sourceFiles, Func<Language, LanguageStatistics> computeStatistic)
        {
            Culture             = culture;
            ComputeStatistic    = computeStatistic;
            SourceFiles         = sourceFiles.AsReadOnly();
            Code                = culture.Name;
            DisplayName         = culture.DisplayName;
        }

        public bool TryGetValue(string key, out string value)
        {
            return Resources.TryGetValue(key, out value);
        }

        public string GetValue(string key)
        {
            if (Resources.TryGetValue(key, out string value))
            {
                return value;
            }

            return null;
        }

        DateTime lastModification;

        DateTime GetLastModification()
        {
            // SourceFiles must not be empty, since Max throws on an empty sequence.
            return SourceFiles.Select(i => File.GetLastWriteTime(i)).Max();
        }

        void LoadFiles()
        {
            // For a key found in several files, the later file in SourceFiles wins.
            _Resources = LocalizationProvider.ReadResX(SourceFiles);
            lastModification = GetLastModification();
        }
        LanguageStatistics languageStatistics;
        public CultureInfo Culture { get; set; } = new CultureInfo("en");

        public Func<Language, LanguageStatistics> ComputeStatistic { get; }

        Dictionary<string, string> _Resources { get; set; }
        public Dictionary<string, string> Resources
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once loaded, and the inner
                // test stops a thread that waited on the lock from loading a second time.
                if (_Resources == null)
                lock (this)
                {
                    if (_Resources == null)
                    {
                        LoadFiles();
                    }
                }
                return _Resources;
            }
        }

        public IReadOnlyList<string> SourceFiles
        {
            get; private set;
        }

        public string Code
        {
            get;
        }

        public string DisplayName
        {
            get;
        }

        /// <summary>
        /// Read from this language's own resources only, so it is null when that key is absent.
        /// </summary>
        public string Author => GetValue("SettingsLangageAuthor");

        public bool IsDefault { get; internal set; }

        public void CheckModifications()
        {
            if (lastModification != GetLastModification())
            {
                LoadFiles();
            }
        }
    }
}
