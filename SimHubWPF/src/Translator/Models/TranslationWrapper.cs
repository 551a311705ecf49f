/*
 * Wraps one localization key across a main-language and a target-language ResXWrapper, exposing
 * the source text, the editable target text and whether the translation is stale. Setting
 * LocalizedText writes to the target set, pushes the entry to LocalizationProvider, sets Modified,
 * raises OnChange and raises PropertyChanged by hand for the computed IsObsolete and IsValid. A
 * translation is stale when the target entry's meta no longer matches the source text or the
 * source version. GetAutomaticTranslation starts two unawaited background translation requests and
 * a similar-translation scan, and that scan reads AssistantModel, which must be set first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PropertyChanged;
using TaltaZa;
using TaltaZa.Extensions;
using WelraLix;

namespace SimHubWPF.Translator.Models
{
    [AddINotifyPropertyChangedInterface]

    public class TranslationWrapper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TranslationWrapper(ResXWrapper mainLanguage, ResXWrapper targetLanguage, string localizationKey, CultureInfo targetCulture, string targetLanguageCode)
        {
            MainLanguage = mainLanguage;
            TargetLanguage = targetLanguage;
            LocalizationKey = localizationKey;
            TargetCulture = targetCulture;
            TargetLanguageCode = targetLanguageCode;


            // DefaultText is read only once, here, so later changes to the main-language entry are
            // not reflected in it.
            DefaultText = MainLanguage.GetEntry(localizationKey)?.Value;

            OriginalTargetEntry = TargetLanguage.GetEntry(localizationKey)?.JsonClone();
        }

        public CultureInfo TargetCulture { get; }
        public string TargetLanguageCode { get; }

        /// <summary>
        /// All three tasks run in parallel and are not awaited; the two result properties are
        /// assigned from background threads when each service replies.
        /// </summary>
        public void GetAutomaticTranslation()
        {
            UpdateSimilarTranslations();

            Task.Run(async () =>
            {
                string automaticTranslationText = null;
                {
                    automaticTranslationText = await GTranslateService.Instance.Translate(TargetCulture, DefaultText, true);
                }

                // Both casings of "tableau de bord" in the reply are replaced with "dashboard"; a
                // null reply leaves the property null.
                AutomaticTranslationText = automaticTranslationText?.Replace("tableau de bord", "dashboard").Replace("Tableau de bord", "Dashboard");
            });

            Task.Run(async () =>
            {
                string automaticTranslationText = null;
                {
                    automaticTranslationText = await DeeplTranslateService.Instance.Translate(TargetCulture, DefaultText, true);
                }

                AutomaticTranslationTextDeepl = automaticTranslationText?.Replace("tableau de bord", "dashboard").Replace("Tableau de bord", "Dashboard");
            });
        }

        /// <summary>
        /// Scans AssistantModel.Translations for other keys with the same DefaultText and keeps
        /// only those with non-blank, non-obsolete text. For example, if keys A and B both have
        /// default "Save" and B is translated, A.SimilarTranslations becomes [B]. AssistantModel
        /// must be set before this runs, otherwise the task faults.
        /// </summary>
        internal Task UpdateSimilarTranslations()
        {
            return Task.Run(()=>
            {

                var similar = new List<TranslationWrapper>();

                var defaultText = DefaultText;

                foreach (var item in AssistantModel.Translations.Where(i => i.DefaultText == defaultText && i.LocalizationKey != LocalizationKey))
                {
                    if (!string.IsNullOrWhiteSpace(item.LocalizedText) && !item.IsObsolete)
                    {
                        similar.Add(item);
                    }
                }

                SimilarTranslations = similar.ToList();
            });
        }


        /// <summary>
        /// Rewrites the target entry with its current text and new meta built from the current
        /// source text, so IsObsolete is recomputed against the latest source. If either entry is
        /// missing, nothing is written, but the notifications still fire and Modified is still set.
        /// </summary>
        internal void MarkReviewed()
        {
            var entry = TargetLanguage.GetEntry(LocalizationKey);
            var source = MainLanguage.GetEntry(LocalizationKey);

            if (entry != null && source != null)
            {
                TargetLanguage.UpdateEntry(LocalizationKey, entry.Value, new LocMeta(source.Value));
            }

            // fire the change manually
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsObsolete)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));
            OnChange?.Invoke(this, EventArgs.Empty);
            Modified = true;
        }

        public List<TranslationWrapper> SimilarTranslations { get; set; }
        public string AutomaticTranslationText { get; private set; }
        public string AutomaticTranslationTextDeepl { get; private set; }
        public string DefaultText { get; }
        public Entry OriginalTargetEntry { get; }

        public bool IsLocalized => !string.IsNullOrWhiteSpace(LocalizedText);

        /// <summary>
        /// Untranslated keys are never reported as obsolete, so IsObsolete only looks at the meta
        /// once the target has text.
        /// </summary>
        public bool IsObsolete
        {
            get
            {
                if (!IsLocalized)
                {
                    return false;
                }

                var source = MainLanguage.GetEntry(LocalizationKey);
                var target = TargetLanguage.GetEntry(LocalizationKey);

                return !IsValidTranslation(source, target);
            }
        }

        /// <summary>
        /// Neither side has meta: valid. Only the source has meta: stale. Only the target has meta:
        /// valid. When both have meta and the target records TranslatedFrom, it must equal the
        /// current source text; for example, a source changed from "Save" to "Save all" makes a
        /// target translated from "Save" stale. Without TranslatedFrom, the two Version values must
        /// match. Both entries must be non-null.
        /// </summary>
        private bool IsValidTranslation(Entry src, Entry tgt)
        {
            var sourceContainsMeta = src.Meta != null;
            var targetContainsMeta = tgt.Meta != null;

            if (!sourceContainsMeta && !targetContainsMeta)
            {
                // valid
                return true;
            }

            if (sourceContainsMeta && !targetContainsMeta)
            {
                // target should have meta
                return false;
            } else if (!sourceContainsMeta && targetContainsMeta)
            {
                // unneccesary meta - valid
                return true;
            }

            if (tgt.Meta.TranslatedFrom != null)
            {
                if (tgt.Meta.TranslatedFrom != src.Value)
                {
                    return false;
                }
            }
            else if (tgt.Meta.Version != src.Meta.Version)
            {
                return false;
            }

            return true;
        }


        public bool IsValid => !IsObsolete && IsLocalized;

        public string LocalizedText
        {
            get => TargetLanguage.GetEntry(LocalizationKey)?.Value;
            set
            {
                // An ordinal comparison means a change of case alone still counts as an edit.
                if (string.Equals(LocalizedText, value, StringComparison.Ordinal))
                    return;

                var sourceEntry = MainLanguage.GetEntry(LocalizationKey);
                var targetEntry = TargetLanguage.GetEntry(LocalizationKey);

                // Blank or whitespace text deletes the target entry instead of storing it, so the
                // key becomes untranslated again.
                if (string.IsNullOrWhiteSpace(value))
                {
                    TargetLanguage.RemoveEntry(LocalizationKey);
                }
                else if (targetEntry == null)
                {
                    // A new entry gets meta recording the current source text only when the source
                    // itself carries meta.
                    TargetLanguage.UpdateEntry(LocalizationKey, value, sourceEntry.Meta != null ? new LocMeta(0, sourceEntry.Value) : null);
                }
                else
                {
                    // Existing entries keep their old meta, so editing the text alone does not
                    // clear an obsolete state; MarkReviewed does that.
                    TargetLanguage.UpdateEntry(LocalizationKey, value, targetEntry.Meta);
                }

                Modified = true;
                OnChange?.Invoke(this, EventArgs.Empty);

                // Pushes the updated entry, or null after a removal, into the live localization
                // provider.
                LocalizationProvider.Instance.TryUpdate(TargetLanguageCode, LocalizationKey, TargetLanguage.GetEntry(LocalizationKey));

                // fire the change manually
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsObsolete)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));
            }
        }

        public event EventHandler OnChange;

        public bool Modified { get; set; }

        public ResXWrapper MainLanguage { get; }
        public ResXWrapper TargetLanguage { get; }
        public string LocalizationKey { get; }
        /// <summary>
        /// Set by TranslatorAssistantModel when it takes ownership of this wrapper.
        /// </summary>
        public TranslatorAssistantModel AssistantModel { get; internal set; }
    }
}
