using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using WelraLix;
using Xunit;

namespace SimHub.Tests.WelraLix
{
    public class LocalizationProviderTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "welralix-" + Guid.NewGuid().ToString("N"));

        public LocalizationProviderTests()
        {
            Directory.CreateDirectory(folder);
            // English is the base, French leaves Save empty, and the French diff file overrides
            // Hello.
            Write("SimHub.resx", ("Hello", "Hello"), ("Save", "Save"), ("OnlyEnglish", "Only English"));
            Write("SimHub.fr.resx", ("Hello", "Bonjour"), ("Save", ""));
            Write("SimHub.fr.diff.resx", ("Hello", "Salut"));
        }

        void Write(string name, params (string Key, string Value)[] entries)
        {
            using (var writer = new ResXResourceWriter(Path.Combine(folder, name)))
            {
                foreach (var entry in entries)
                {
                    writer.AddResource(entry.Key, entry.Value);
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TheTranslatorSavesOnlyChangesToTheDiffFileAndReadsThemMerged()
        {
            var path = Path.Combine(folder, "SimHub.fr.resx");
            var target = new ResXDiffWrapper(path);
            // False: the diff already holds "Salut" for Hello, so nothing changes.
            Assert.False(target.UpdateEntry("Hello", "Salut"));
            // The meta records the English text the translation was made from.
            Assert.True(target.UpdateEntry("Save", "Enregistrer", new LocMeta("Save")));
            target.Save();

            var diff = new ResXWrapper(Path.Combine(folder, "SimHub.fr.diff.resx"));
            // Both entries go to the diff file; the French file keeps its empty Save.
            Assert.Equal(new[] { "Hello", "Save" }, diff.Entries.Keys.OrderBy(i => i));
            Assert.Equal("Salut", diff.GetEntry("Hello").Value);

            var reloaded = new ResXDiffWrapper(path);
            // Keys are looked up case-insensitively.
            Assert.Equal("Enregistrer", reloaded.GetEntry("save").Value);
            Assert.Equal("Save", reloaded.GetEntry("Save").Meta.TranslatedFrom);
            Assert.Equal("", new ResXWrapper(path).GetEntry("Save").Value);
        }

        [Fact]
        public void LanguageFilesAreGroupedByTheCultureAfterTheLastDot()
        {
            // The culture is the segment after the last dot; a file with no culture segment, such
            // as "My.Plugin", is English with the full base name.
            var french = CultureHelper.ParseResxFile("Languages/Strings.fr-FR.resx");
            var english = CultureHelper.ParseResxFile("Languages/SimHub.resx");
            var dotted = CultureHelper.ParseResxFile("Languages/My.Plugin.resx");
            var suffixedEnglish = CultureHelper.ParseResxFile("Languages/SimHub.en.resx");

            Assert.Equal(("Strings", "fr-FR"), (french.BaseName, french.Culture.Name));
            Assert.Equal(("SimHub", "en"), (english.BaseName, english.Culture.Name));
            Assert.Equal(("My.Plugin", "en"), (dotted.BaseName, dotted.Culture.Name));
            Assert.False(CultureHelper.IsInvalidEnglish(english));
            // English must sit in the unsuffixed file; an ".en.resx" file is flagged.
            Assert.True(CultureHelper.IsInvalidEnglish(suffixedEnglish));
        }

        [Fact]
        public void LookupUsesTheCurrentLanguageThenEnglishThenTheDefault()
        {
            var provider = new LocalizationProvider(folder);
            Assert.Equal("Hello", provider.GetValue("hello", "default"));

            provider.SetLanguage("fr");

            Assert.Equal("Salut", provider.GetValue("Hello", "default"));          // the .diff.resx overrides the translation
            Assert.Equal("Save", provider.GetValue("Save", "default"));            // an empty translation falls back to English
            Assert.Equal("Only English", provider.GetValue("OnlyEnglish", null));
            Assert.Equal("default", provider.GetValue("Missing", "default"));
            Assert.Equal(66, provider.CurrentLanguage.LanguageStatistics.TranslationProgress); // 2 of 3 English keys, truncated

            // An unknown code falls back to English.
            provider.SetLanguage("xx");
            Assert.Equal("en", provider.CurrentLanguage.Code);
        }

        [Fact]
        public void ListenersSeeTheNewLanguageAndSingleEntryUpdates()
        {
            var provider = new LocalizationProvider(folder);
            var seen = new List<string>();
            // The handler reads the value at the moment the event fires, so each entry shows what
            // listeners see then.
            provider.LanguageChanged += (s, e) => seen.Add(e.CurrentLanguage.Code + ":" + (e.Key ?? "*") + ":" + provider.GetValue("Hello", null));

            provider.SetLanguage("fr");
            // Setting the language already in use raises no event.
            provider.SetLanguage("fr");
            // A single-entry update raises the event with its key, and the new value is already
            // readable.
            provider.TryUpdate("fr", "Hello", new Entry("Hello", "Coucou"));

            Assert.Equal(new[] { "fr:*:Salut", "fr:Hello:Coucou" }, seen);
        }
    }
}
