/*
 * Keeps translated strings in memory, grouped first by a two-letter language code and then by a
 * key string, and mirrors them to a JSON file. TranslationMemory loads that file once, serves
 * lookups under a lock, and turns each Store into a debounced background save that writes a temp
 * file and swaps it into place. TranslationService pairs two lazily created memories: a preheated
 * one under Languages and a live one under PluginsData. Translate tries both memories and
 * otherwise calls the subclass's TranslateInternal one request at a time, storing non-empty
 * results in the live memory. The DeepL subclass first checks the account's remaining character
 * quota, while the Google subclass maps the culture to a language enum.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SimHubWPF.Translator.Models
{
    /// <summary>
    /// Shared by the UI thread and the background save task, so every read or write of Data goes
    /// through _sync.
    /// </summary>
    public class TranslationMemory : IDisposable
    {
        /// <summary>
        /// Outer key is the lowercase two-letter language code and inner key is the lookup string;
        /// TranslationService passes the untranslated source text here.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Data = new Dictionary<string, Dictionary<string, string>>();
        private readonly string _filePath;
        /// <summary>
        /// The temp file sits next to the target so the final swap stays on the same volume.
        /// </summary>
        private readonly string _tempFilePath;
        /// <summary>
        /// Holds the token of the most recently scheduled save; each new Store cancels the previous
        /// one.
        /// </summary>
        private CancellationTokenSource _debounceCts;
        private bool _disposed;
        private const int DebounceDelayMs = 400;

        /// <summary>
        /// _sync guards Data and the file write, while _debounceSync guards only the swap of
        /// _debounceCts, so scheduling a save never waits for a write in progress.
        /// </summary>
        private readonly object _sync = new object();
        private readonly object _debounceSync = new object();

        public TranslationMemory(string filePath)
        {
            _filePath = filePath;
            _tempFilePath = filePath + ".tmp";
            // A missing file, unreadable content or invalid JSON all leave an empty memory, and a
            // file containing the JSON literal null is replaced by an empty dictionary through the
            // ?? fallback.
            if (File.Exists(filePath))
            {
                try
                {
                    var json = File.ReadAllText(filePath);
                    Data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(json) ??
                           new Dictionary<string, Dictionary<string, string>>();
                }
                catch
                {
                    Data = new Dictionary<string, Dictionary<string, string>>();
                }
            }
        }

        /// <summary>
        /// Serializes under the same lock as TryGet and Store, so the JSON never reflects a
        /// half-applied Store.
        /// </summary>
        private void SaveInternal()
        {
            lock (_sync)
            {
                var json = JsonConvert.SerializeObject(Data, Formatting.Indented);

                using (var fs = new FileStream(_tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var writer = new StreamWriter(fs))
                {
                    writer.Write(json);
                    writer.Flush();
                    // Flush(true) pushes the bytes to disk before the swap, so the target file is
                    // only replaced by a fully written copy.
                    fs.Flush(true);
                    writer.Close();
                    fs.Close();
                }

                SafeReplace(_tempFilePath, _filePath);
                System.Threading.Thread.Sleep(200);
            }
        }
        /// <summary>
        /// File.Replace is used when the target exists and File.Move when it does not, with no
        /// backup file kept.
        /// </summary>
        private void SafeReplace(string sourceTempFile, string destFile)
        {

            // Retries only IOException, which covers a file briefly locked by another reader, up
            // to 10 attempts spaced 30 ms apart; the 10th failure is rethrown, and any other
            // exception type escapes on the first attempt.
            const int maxAttempts = 10;
            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                try
                {
                    if (File.Exists(destFile))
                        File.Replace(sourceTempFile, destFile, null);
                    else
                        File.Move(sourceTempFile, destFile);
                    break;
                }
                catch (IOException)
                {
                    if (attempt == maxAttempts - 1) throw;
                    System.Threading.Thread.Sleep(30);
                }
            }
        }

        /// <summary>
        /// Debounces saves: Store calls at 0, 100 and 250 ms each cancel the previous delay, so a
        /// single write runs at 650 ms, 400 ms after the last call.
        /// </summary>
        private void ScheduleSave()
        {
            CancellationToken ct;
            lock (_debounceSync)
            {
                _debounceCts?.Cancel();
                _debounceCts = new CancellationTokenSource();
                ct = _debounceCts.Token;

                // The task is discarded and only cancellation is caught inside it, so nothing
                // awaits the write.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await Task.Delay(DebounceDelayMs, ct);
                        // Covers a cancel that arrives after the delay has finished but before the
                        // save begins.
                        if (!ct.IsCancellationRequested)
                            SaveInternal();
                    }
                    catch (TaskCanceledException) { /* superseded */ }
                });
            }
        }

        /// <summary>
        /// Returns false with value set to null when the language has no entries, and otherwise
        /// whatever the inner lookup gives.
        /// </summary>
        public bool TryGet(string lang, string hash, out string value)
        {
            lock (_sync)
            {
                value = null;
                if (Data.TryGetValue(lang, out var langDict))
                    return langDict.TryGetValue(hash, out value);
                return false;
            }
        }

        public void Store(string lang, string hash, string value)
        {
            // Checked outside the lock; once Dispose has run, stores are silently dropped and no
            // further saves are scheduled.
            if (_disposed) return;
            lock (_sync)
            {
                if (!Data.TryGetValue(lang, out var langDict))
                {
                    langDict = new Dictionary<string, string>();
                    Data[lang] = langDict;
                }
                langDict[hash] = value;
            }
            ScheduleSave();
        }

        /// <summary>
        /// Cancels any pending debounced save and then writes synchronously, so data stored within
        /// the last 400 ms still reaches the file.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            lock (_debounceSync)
            {
                _debounceCts?.Cancel();
            }
            // Flush immediately
            SaveInternal();
        }
    }

    /// <summary>
    /// Takes the service name, such as Deepl or GoogleTranslate, and places it in both cache file
    /// names.
    /// </summary>
    public abstract class TranslationService : WelraLix.ITranslationService
    {
        /// <summary>
        /// Preheated memory, read-only from this class; the live memory receives the new
        /// translations.
        /// </summary>
        private System.Lazy<TranslationMemory> CachedTranslationMemory;
        private System.Lazy<TranslationMemory> LiveTranslationMemory;

        public TranslationService(string name)
        {
            string memoryFile = $@"Languages\TranslationCache{name}.json";
            var liveTranslationMemoryFile = $@"PluginsData\TranslationCache{name}.json";
            LiveTranslationMemory = new Lazy<TranslationMemory>(() =>
            {
                return new TranslationMemory(liveTranslationMemoryFile);
            });
            // When both paths are equal, both fields share one Lazy, so the file is loaded once
            // and only one instance saves to it.
            if (liveTranslationMemoryFile == memoryFile)
            {
                this.CachedTranslationMemory = this.LiveTranslationMemory;
            }
            else
            {
                this.CachedTranslationMemory = new Lazy<TranslationMemory>(() =>
                {
                    return new TranslationMemory(memoryFile);
                });
            }

        }

        /// <summary>
        /// Leaves both memory fields unassigned.
        /// </summary>
        protected TranslationService()
        {

        }

        public bool TryTranslateFromPreheated(System.Globalization.CultureInfo targetCulture, string source, out string translation)
        {
            // For example, a de-DE culture yields "de", which matches the language key used by
            // Store.
            var lang = targetCulture.TwoLetterISOLanguageName.ToLower();
            return CachedTranslationMemory.Value.TryGet(lang, source, out translation);
        }
        public bool IsCached(System.Globalization.CultureInfo targetCulture, string source)
        {
            var lang = targetCulture.TwoLetterISOLanguageName.ToLower();
            // Reports true if either memory has the entry, without calling any translation
            // backend.
            return LiveTranslationMemory.Value.TryGet(lang, source, out var _) ||
        CachedTranslationMemory.Value.TryGet(lang, source, out var _);
        }

        protected abstract Task<string> TranslateInternal(System.Globalization.CultureInfo targetCulture, string source);
        private readonly SemaphoreSlim _translateLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Lookup order is live memory, preheated memory, then the backend; with
        /// allowReplacementText set to false, a failure returns null instead of the fixed message.
        /// </summary>
        public async Task<string> Translate(System.Globalization.CultureInfo targetCulture, string source, bool allowReplacementText = true)
        {
            var lang = targetCulture.TwoLetterISOLanguageName.ToLower();

            // Fast path 1: already possessed live cache
            if (LiveTranslationMemory.Value.TryGet(lang, source, out var cached))
                return cached;

            // Fast path 2: extension preheated cache
            if (CachedTranslationMemory.Value.TryGet(lang, source, out var extCached))
                return extCached;
            // The semaphore lets only one backend call run at a time across all callers of this
            // instance.
            await _translateLock.WaitAsync();
            try
            {
                // Checked again after waiting, because a caller that held the semaphore may have
                // just stored this same source text.
                var liveMemoryHit2 = LiveTranslationMemory.Value.TryGet(lang, source, out var doubleCached);
                if (liveMemoryHit2)
                {
                    return doubleCached;
                }
                var result = await TranslateInternal(targetCulture, source);
                // Null or empty backend results are not cached, so the next call asks the backend
                // again.
                if (!string.IsNullOrEmpty(result))
                {
                    LiveTranslationMemory.Value.Store(lang, source, result);
                    return result;
                }
                return allowReplacementText ? "Translation service not available or usage limit reached" : null;
            }
            catch
            {
                return allowReplacementText ? "Translation service not available or usage limit reached" : null;
            }
            finally
            {
                _translateLock.Release();
            }

        }

    }

    public class DeeplTranslateService : TranslationService
    {
        public static DeeplTranslateService Instance { get; } = new DeeplTranslateService();
        public int? CharacterCount { get; private set; }
        public int? CharacterLimit { get; private set; }
        /// <summary>
        /// Starts at MinValue, so the first check always queries usage.
        /// </summary>
        private DateTime _lastUsageCheck = DateTime.MinValue;

        private DeeplTranslateService() : base("Deepl")
        {
        }

        /// <summary>
        /// Returns false when no DeepL key is set or the usage query throws. Otherwise it returns
        /// true, having refreshed the counts if either was unknown or more than 30 seconds old; a
        /// call 20 seconds after the last check (0.33 minutes) reuses the cached counts.
        /// </summary>
        private async Task<bool> RefreshUsageIfNeeded()
        {
            if (string.IsNullOrEmpty(SimHubWPF.Properties.SettingsEx.TranslateSettings.DeepLKey))
            {
                return false;
            }

            if ((!CharacterCount.HasValue || !CharacterLimit.HasValue ||
                  (DateTime.UtcNow - _lastUsageCheck).TotalMinutes > 0.5)) // refresh every 30 seconds
            {
                try
                {
                    var usage = await Translator.DeepL.DeepLTranslator.GetUsageAsync(SimHubWPF.Properties.SettingsEx.TranslateSettings.DeepLKey);
                    CharacterLimit = usage.CharacterLimit;
                    CharacterCount = usage.CharacterCount;
                    _lastUsageCheck = DateTime.UtcNow;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        protected override async Task<string> TranslateInternal(System.Globalization.CultureInfo targetCulture, string source)
        {
            if (!await RefreshUsageIfNeeded())
                return null;
            // Refuses to translate when fewer than 10,000 characters remain: a limit of 500,000
            // with 495,000 used leaves 5,000, so the result is null.
            if (CharacterLimit.Value - CharacterCount.Value < 10_000)
                return null;
            try
            {
                // Source language is fixed to EN, and the target is the culture's two-letter name
                // as given, without lowercasing.
                var res = await Translator.DeepL.DeepLTranslator.TranslateWithContextAsync(SimHubWPF.Properties.SettingsEx.TranslateSettings.DeepLKey, source, targetCulture.TwoLetterISOLanguageName, null, "EN");
                // Refreshes the counts after the call; its result is ignored, so a translation
                // already obtained is still returned.
                await RefreshUsageIfNeeded();
                return res;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Batch work needs more than 100,000 remaining characters, which is a stricter threshold
        /// than the 10,000 required for a single translation.
        /// </summary>
        internal async Task<bool> QuotaAllowBatchTranslate()
        {
            if (!await RefreshUsageIfNeeded())
                return false;
            return this.CharacterLimit.Value - this.CharacterCount.Value > 100_000;
        }
    }

    public class GTranslateService : TranslationService
    {
        public static GTranslateService Instance { get; } = new GTranslateService();
        private GTranslateService() : base("GoogleTranslate")
        {
        }

        /// <summary>
        /// Runs synchronously and wraps the result with Task.FromResult, so the HTTP call happens
        /// while Translate holds its semaphore.
        /// </summary>
        protected override Task<string> TranslateInternal(System.Globalization.CultureInfo targetCulture, string source)
        {
            string translation = null;

            var client = new GTradRestAPI.GTradRestAPIClient(null);
            // The lowercase two-letter code must match a member of the language enum by name; if
            // none matches and the code is "zh", the zh_CN member is used instead.
            if (Enum.TryParse(targetCulture.TwoLetterISOLanguageName.ToLower(), out GTradRestAPI.Languages language))
            {
                try
                {
                    var result = client.Translate(GTradRestAPI.Languages.en, language, source);
                    translation = result?.TranslatedText;
                }
                catch
                {

                }
            }
            else if (targetCulture.TwoLetterISOLanguageName == "zh")
            {
                try
                {
                    translation = client.Translate(GTradRestAPI.Languages.en, GTradRestAPI.Languages.zh_CN, source)?.TranslatedText;
                }
                catch
                {

                }
            }

            // Stays null when no language matched or the client threw, which Translate turns into
            // the replacement text or null.
            return Task.FromResult(translation);
        }
    }
}
