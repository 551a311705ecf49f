/*
 * Represents one culture's set of resx files and loads their entries lazily into a key-to-Entry
 * dictionary through LocalizationProvider.ReadResX the first time Resources is read. GetValue and
 * Author look values up in that dictionary, and TryUpdate edits it in place. Statistics come from
 * an injected delegate and are cached after the first call. GetFileName maps a file from another
 * language to this language's counterpart. When there is no counterpart, it builds a
 * "<base>.<culture>.resx" path beside the given file. ParsedResxFile and Entry are read-only
 * records that carry a file's identity and its key/value data.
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
        public IReadOnlyList<ParsedResxFile> SourceFiles { get; private set; }
        public ParsedResxFile? SimHubSourceFile { get; private set; }

        public string? Code { get; }
        public string? DisplayName { get; }
        public string? Author => GetValue("SettingsLangageAuthor");

        public bool IsDefault { get; internal set; }
        public Func<Language, LanguageStatistics> ComputeStatistic { get; }
        public LanguageStatistics LanguageStatistics
        {
            get
            {
                // The delegate runs on the first read, and its result is reused while it is
                // non-null. Later edits through TryUpdate therefore do not refresh these figures.
                languageStatistics = languageStatistics ?? ComputeStatistic.Invoke(this);
                return languageStatistics;
            }
        }

        public CultureInfo? Culture { get; internal set; } = new CultureInfo("en");

        public Language(CultureInfo culture, List<ParsedResxFile> sourceFiles, Func<Language, LanguageStatistics> computeStatistic)
        {
            Culture = culture;
            ComputeStatistic = computeStatistic;
            SourceFiles = sourceFiles.AsReadOnly();
            // Ordinal, case-sensitive match on the base name "SimHub". It is null when no file has
            // that base name.
            SimHubSourceFile = SourceFiles.FirstOrDefault(i => i.BaseName.Equals("SimHub"));
            Code = culture.Name;
            DisplayName = culture.DisplayName;
        }

        public bool TryGetValue(string key, out Entry? value)
        {
            return Resources.TryGetValue(key, out value);
        }

        public string GetValue(string key)
        {
            if (TryGetValue(key, out var value))
            {
                return value.Value;
            }
            return null;
        }

        DateTime lastModification;
        LanguageStatistics languageStatistics;

        DateTime GetLastModification()
        {
            // Newest write time across all source files. An empty SourceFiles makes Max throw.
            return SourceFiles.Select(i => File.GetLastWriteTime(i.FileName)).Max();
        }

        void LoadFiles()
        {
            // The flag is false only for the neutral "en" culture, in any casing. It is true for
            // every other culture, including "en-US".
            _Resources = LocalizationProvider.ReadResX(SourceFiles, !Culture.Name.Equals("en", StringComparison.InvariantCultureIgnoreCase));
            lastModification = GetLastModification();
        }

        Dictionary<string, Entry>? _Resources { get; set; }
        public Dictionary<string, Entry>? Resources
        {
            get
            {
                if (_Resources == null)
                {
                    // The second null test inside the lock stops two threads that both saw null
                    // from loading the files twice.
                    lock (this)
                    {
                        if (_Resources == null)
                            LoadFiles();
                    }
                }
                return _Resources;
            }
        }

        internal void TryUpdate(string localizationKey, Entry? value)
        {
            if (value == null)
            {
                Resources.Remove(localizationKey);
                return;
            };
            Resources[localizationKey] = value;
        }

        public string GetFileName(ParsedResxFile sourceFile)
        {
            // Example: this language is fr and sourceFile is C:\res\SimHub.de.resx with base
            // SimHub. With no match, the result is C:\res\SimHub.fr.resx.
            var found = SourceFiles.FirstOrDefault(i => string.Equals(i.BaseName, sourceFile.BaseName, StringComparison.OrdinalIgnoreCase));
            if (found != null)
            {
                return found.FileName;
            }
            var fileNameWithoutExtension = sourceFile.BaseName;
            var fileCulture = Culture.Name;
            var filaName = fileNameWithoutExtension + "." + fileCulture + ".resx";
            return Path.Combine(Path.GetDirectoryName(sourceFile.FileName) ?? "", filaName);
        }
    }

    public sealed class ParsedResxFile
    {
        public string FileName { get; }
        public string BaseName { get; }
        public CultureInfo Culture { get; }

        public ParsedResxFile(string fileName, string baseName, CultureInfo culture)
        {
            FileName = fileName;
            BaseName = baseName;
            Culture = culture;
        }
    }
    public class Entry
    {
        public Entry(string key, string value, LocMeta meta = null, string sourceFile = null)
        {
            Key = key;
            Value = value;
            Meta = meta;
            SourceFile = sourceFile;
        }
        public string Key { get; }
        public string Value { get; }
        [Newtonsoft.Json.JsonIgnore]
        public string SourceFile { get; }
        public LocMeta Meta { get; }

        public Entry Clone()
        {
            // Meta is passed by reference, so the copy shares the same metadata object.
            return new Entry(Key, Value, Meta, SourceFile);
        }
    }
}
