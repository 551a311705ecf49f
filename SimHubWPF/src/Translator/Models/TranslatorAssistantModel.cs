/*
 * Drives the translation assistant: it holds every TranslationWrapper, a filtered list
 * Untranslated, and a cursor CurrentTranslation that Next, Previous and SetCurrent move, each
 * requesting automatic translations for the new item. The constructor links each wrapper back to
 * this model, listens to its OnChange to set Modified, starts a background pass that fills the
 * similar-translation lists, builds the list and selects the first entry. Changes to the filter
 * properties rebuild the list through a throttled dispatcher call. Save and SaveToSource write the
 * target file and clear all Modified flags while holding a lock on TargetLanguage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PropertyChanged;
using SimHubWPF.Properties;
using TaltaZa.Extensions;
using TaltaZa.WPF;
using WelraLix;

namespace SimHubWPF.Translator.Models
{
    [AddINotifyPropertyChangedInterface]
    public class TranslatorAssistantModel
    {
        private DebounceDispatcher debounceDispatcher = new DebounceDispatcher();

        public TranslatorAssistantModel(ResXWrapper sourceLanguage, ResXDiffWrapper targetLanguage, ObservableCollection<TranslationWrapper> translations, CultureInfo culture, List<SLoc> filter = null)
        {
            SourceLanguage = sourceLanguage;
            TargetLanguage = targetLanguage;
            Translations = translations;

            foreach (var item in Translations)
            {
                item.AssistantModel = this;
                // A weak subscription means the wrappers do not keep this model alive through
                // their OnChange event.
                WeakEventManager<TranslationWrapper, EventArgs>.AddHandler(item, nameof(TranslationWrapper.OnChange), OnTranslationChange);
            }

            // Similar translations are filled in one item after another in the background without
            // being awaited. Until an item is done, its SimilarTranslations is null, which the
            // similar-available filter counts as zero.
            Task.Run(async() =>
            {
                foreach (var item in Translations)
                {
                    await item.UpdateSimilarTranslations();
                }
            });

            // A filter list, such as strings collected by the inspector, shows every matching key;
            // without one, only untranslated or obsolete keys are shown.
            if (filter != null)
            {
                FilterUntranslated = false;
            } else
            {
                FilterUntranslated = true;
            }
            Culture = culture;
            Filter = filter;
            // Run directly, not throttled, so Untranslated is filled before Next selects an item.
            UpdateListCore();

            Next();

            NextCommand = new DelegateCommand((o) => {Next();});
            PreviousCommand = new DelegateCommand((o) => {Previous(); });
            MarkReviewedCommand = new DelegateCommand((o) => {CurrentTranslation?.MarkReviewed(); });
        }

        private void OnTranslationChange(object sender, EventArgs e)
        {
            // Uses the same lock as Save and SaveToSource, so raising the flag and clearing it
            // cannot interleave.
            lock (TargetLanguage)
            {
                Modified = true;
            }
        }

        public void Save()
        {
            lock (TargetLanguage)
            {
                TargetLanguage.Save();

                foreach (var item in Translations)
                {
                    item.Modified = false;
                }

                Modified = false;
            }
        }

        public string FilterString
        {
            get => _FilterString;
            set
            {
                if (string.Equals(_FilterString, value, StringComparison.Ordinal))
                    return;

                _FilterString = value;
                UpdateList();
            }
        }

        private void UpdateList()
        {
            // Hands the rebuild to DebounceDispatcher with a 200 ms interval at ApplicationIdle
            // priority, so typing in the search box does not rebuild the list on every keystroke.
            debounceDispatcher.Throttle(200,
                o =>
                {
                    UpdateListCore();
                },
                null,
                DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Filters are applied in order: key filter, untranslated or obsolete, has similar
        /// translations, edited, then a case-insensitive search over key, default text and
        /// localized text. For example, with FilterUntranslated set and FilterString "save", an
        /// untranslated key whose default text is "Save all" is kept. The lazy query is evaluated
        /// once, by ToList.
        /// </summary>
        private void UpdateListCore()
        {
            var untranslated = Translations.Where(i =>
                // collected strings filter
                (Filter == null || Filter.Any(j => j.ResourceKey == i.LocalizationKey)));

            if (FilterUntranslated)
            {
                untranslated = untranslated.Where(i => 
                    // only untranslated
                    !i.IsLocalized || i.IsObsolete);
            }

            if (FilterSimilarAvailable)
            {
                untranslated = untranslated.Where(i =>
                    // only with similar translations
                    (i.SimilarTranslations?.Count ?? 0) > 0);
            }


            if (FilterEdited)
            {
                untranslated = untranslated.Where(i =>
                    // only edited
                    i.Modified);
            }

            // search string filter
            if (!string.IsNullOrEmpty(FilterString))
            {
                untranslated = untranslated.Where(i =>
                    (i.LocalizationKey?.Contains(FilterString, StringComparison.InvariantCultureIgnoreCase) == true) ||
                    (i.DefaultText?.Contains(FilterString, StringComparison.InvariantCultureIgnoreCase) == true) ||
                    (i.LocalizedText?.Contains(FilterString, StringComparison.InvariantCultureIgnoreCase) == true));
            }

            Untranslated = untranslated.ToList();
        }

        public bool FilterUntranslated
        {
            get => _FilterUntranslated;
            set
            {
                if (_FilterUntranslated == value)
                    return;

                _FilterUntranslated = value;
                UpdateList();
            }
        }

        public bool FilterSimilarAvailable
        {
            get => _FilterSimilarAvailable;
            set
            {
                if (_FilterSimilarAvailable == value)
                    return;

                _FilterSimilarAvailable = value;
                UpdateList();
            }
        }

        public bool FilterEdited
        {
            get => _FilterEdited;
            set
            {
                if (_FilterEdited == value)
                    return;

                _FilterEdited = value;
                UpdateList();
            }
        }

        /// <summary>
        /// One-based index and count, for example "3/10" for the third of ten. It shows "0/10" when
        /// the current item is not in the filtered list, because IndexOf returns -1.
        /// </summary>
        public string Position => ((Untranslated.IndexOf(CurrentTranslation))+1).ToString() + "/" + Untranslated.Count.ToString();

        public TranslationWrapper CurrentTranslation
        {
            get => _CurrentTranslation;
            set
            {
                if (Equals(_CurrentTranslation, value))
                    return;

                _CurrentTranslation = value;
            }
        }
        #region Commands

        public DelegateCommand NextCommand { get; }

        public DelegateCommand PreviousCommand { get; }

        public DelegateCommand MarkReviewedCommand { get; }


        #endregion


        public void Next()
        {
            // With nothing selected yet, both directions start at the first entry of the filtered
            // list.
            if (CurrentTranslation == null)
            {
                CurrentTranslation = Untranslated.FirstOrDefault();
            } else
            { 
                CurrentTranslation = Untranslated.NextCycleOrFirst(CurrentTranslation);
            }

            CurrentTranslation?.GetAutomaticTranslation();
        }


        public void Previous()
        {
            if (CurrentTranslation == null)
            {
                CurrentTranslation = Untranslated.FirstOrDefault();
            } else
            {
                CurrentTranslation = Untranslated.PreviousCycleOrLast(CurrentTranslation);
            }

            CurrentTranslation?.GetAutomaticTranslation();
        }

        internal void SetCurrent(TranslationWrapper wrapper)
        {
            CurrentTranslation = wrapper;
            CurrentTranslation?.GetAutomaticTranslation();
        }

        /// <summary>
        /// Writes the consolidated target to the given path without touching the Modified flags.
        /// </summary>
        internal void Export(string fileName)
        {
            TargetLanguage.SaveConsolidated(fileName);
        }

        internal void SaveToSource()
        {
            lock (TargetLanguage)
            {
                // remove any keys not present in the source language
                foreach (var remove in TargetLanguage.Entries.ToList())
                {
                    if (!SourceLanguage.Entries.ContainsKey(remove.Key))
                    {
                        TargetLanguage.RemoveEntry(remove.Key);
                    }
                }

                // Writes back to the file the target was loaded from, which is why the stale keys
                // are pruned first.
                TargetLanguage.SaveConsolidated(TargetLanguage.Filename);

                foreach (var item in Translations)
                { 
                    item.Modified = false;
                }

                Modified = false;
            }
        }

        public List<TranslationWrapper> Untranslated { get; set; }

        public ResXWrapper SourceLanguage { get; }
        public ResXDiffWrapper TargetLanguage { get; }
        public ObservableCollection<TranslationWrapper> Translations { get; set; }
        public CultureInfo Culture { get; }
        public List<SLoc> Filter { get; }

        public bool Modified { get; private set; }

        private string _FilterString;
        private bool _FilterUntranslated;
        private bool _FilterSimilarAvailable;
        private bool _FilterEdited;
        private TranslationWrapper _CurrentTranslation;

        /// <summary>
        /// Reads and writes the translate settings directly; a changed value is saved to the
        /// settings store at once, and an unchanged one is ignored.
        /// </summary>
        public string DeepLApiKey
        {
            get => SettingsEx.TranslateSettings.DeepLKey;
            set 
            {
                if (string.Equals(DeepLApiKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                SettingsEx.TranslateSettings.DeepLKey = value;
                SettingsEx.SaveTranslateSettings();
            } 
        }
    }
}
