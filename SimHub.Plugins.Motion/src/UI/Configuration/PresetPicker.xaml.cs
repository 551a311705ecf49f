/*
 * Dialog content that lets the user build an ordered combination of motion hardware presets.
 * Assigning Presets wraps each preset in a PresetSelectionItem and clears any selection. Whether a
 * candidate fits is decided by asking MotionHardwarePresetCombinationLayout.TryCreate to lay out
 * the current selection plus that candidate. Every change to the selection goes through
 * UpdateCompatibility, which recomputes the filtered list and the read-only flags the XAML binds
 * to. SelectedPresets and SelectedPresetItems are kept parallel by index, so each add, remove or
 * move is applied to both.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using MediaBrush = System.Windows.Media.Brush;
using MediaSystemFonts = System.Windows.SystemFonts;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionPresets;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.UI.Configuration
{
    public partial class PresetPicker : SHDialogContentBase
    {
        /// <summary>
        /// Registered read-only: only this class can set the value, through the key, while bindings
        /// read the public property below.
        /// </summary>
        private static readonly DependencyPropertyKey ShowNoCompatiblePresetMessagePropertyKey =
           DependencyProperty.RegisterReadOnly(
               nameof(ShowNoCompatiblePresetMessage),
               typeof(bool),
               typeof(PresetPicker),
               new PropertyMetadata(false));

        public static readonly DependencyProperty ShowNoCompatiblePresetMessageProperty =
            ShowNoCompatiblePresetMessagePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey ShowNoSearchResultsMessagePropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(ShowNoSearchResultsMessage),
                typeof(bool),
                typeof(PresetPicker),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ShowNoSearchResultsMessageProperty =
            ShowNoSearchResultsMessagePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey ShowCompatiblePresetsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(ShowCompatiblePresets),
                typeof(bool),
                typeof(PresetPicker),
                new PropertyMetadata(true));

        public static readonly DependencyProperty ShowCompatiblePresetsProperty =
            ShowCompatiblePresetsPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey CanAddAnotherPresetPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(CanAddAnotherPreset),
                typeof(bool),
                typeof(PresetPicker),
                new PropertyMetadata(false));

        public static readonly DependencyProperty CanAddAnotherPresetProperty =
            CanAddAnotherPresetPropertyKey.DependencyProperty;

        /// <summary>
        /// One wrapper per entry in Presets; rebuilt only by RefreshItems.
        /// </summary>
        public ObservableCollection<PresetSelectionItem> PresetItems { get; } = new ObservableCollection<PresetSelectionItem>();
        /// <summary>
        /// Parallel to SelectedPresets: the item at index i wraps the preset at index i.
        /// </summary>
        public ObservableCollection<PresetSelectionItem> SelectedPresetItems { get; } = new ObservableCollection<PresetSelectionItem>();
        /// <summary>
        /// The compatible items that also match the current search text; rebuilt by
        /// UpdateCompatibility.
        /// </summary>
        public ObservableCollection<PresetSelectionItem> CompatiblePresetItems { get; } = new ObservableCollection<PresetSelectionItem>();

        private static readonly DependencyPropertyKey ShowTwoDofPrimaryChoicePropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(ShowTwoDofPrimaryChoice),
                typeof(bool),
                typeof(PresetPicker),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ShowTwoDofPrimaryChoiceProperty =
            ShowTwoDofPrimaryChoicePropertyKey.DependencyProperty;

        /// <summary>
        /// Order matters: the first entry becomes SelectedPreset, and choosing the primary 2-DOF
        /// preset reorders this list.
        /// </summary>
        public ObservableCollection<MotionHardwarePreset> SelectedPresets { get; } = new ObservableCollection<MotionHardwarePreset>();
        private string presetSearchText = string.Empty;

        public PresetPicker()
        {
            InitializeComponent();
            // The built-in OK button stays hidden; confirmation goes through
            // ConfirmSelection_Click instead.
            ShowOk = false;
            ShowCancel = true;
            // The selection is still empty here, so this leaves OK disabled.
            SelectedPresetChanged();
            Title = "Presets";
        }
        /// <summary>
        /// Set only by ConfigureManually_Click just before the dialog closes with Cancel, so the
        /// caller can tell that choice apart from a plain cancel.
        /// </summary>
        public bool ConfigureManually { get; private set; }

        public bool ShowNoCompatiblePresetMessage
        {
            get => (bool)this.GetValue(ShowNoCompatiblePresetMessageProperty);
            private set => this.SetValue(ShowNoCompatiblePresetMessagePropertyKey, value);
        }

        public bool ShowNoSearchResultsMessage
        {
            get => (bool)this.GetValue(ShowNoSearchResultsMessageProperty);
            private set => this.SetValue(ShowNoSearchResultsMessagePropertyKey, value);
        }

        public bool ShowCompatiblePresets
        {
            get => (bool)this.GetValue(ShowCompatiblePresetsProperty);
            private set => this.SetValue(ShowCompatiblePresetsPropertyKey, value);
        }

        public bool CanAddAnotherPreset
        {
            get => (bool)this.GetValue(CanAddAnotherPresetProperty);
            private set => this.SetValue(CanAddAnotherPresetPropertyKey, value);
        }

        public bool ShowTwoDofPrimaryChoice
        {
            get => (bool)this.GetValue(ShowTwoDofPrimaryChoiceProperty);
            private set => this.SetValue(ShowTwoDofPrimaryChoicePropertyKey, value);
        }

        /// <summary>
        /// Only assigning a new collection runs the callback. Adding to or removing from the same
        /// collection does not rebuild the items, because nothing here subscribes to its changes.
        /// </summary>
        public static readonly DependencyProperty PresetsProperty = DependencyProperty.Register(
            nameof(Presets), 
            typeof(ObservableCollection<MotionHardwarePreset>), 
            typeof(PresetPicker),
            new PropertyMetadata(null, (d, e) =>
            {
                (d as PresetPicker)?.RefreshItems();
            }
            ));


        public ObservableCollection<MotionHardwarePreset> Presets
        {
            get => (ObservableCollection<MotionHardwarePreset>)GetValue(PresetsProperty);
            set => SetValue(PresetsProperty, value);
        }

        public static readonly DependencyProperty SelectedPresetProperty = DependencyProperty.Register(
            "SelectedPreset", typeof(MotionHardwarePreset), typeof(PresetPicker), 
            new PropertyMetadata(null, (d, e) =>
            {
                (d as PresetPicker).SelectedPresetChanged();
            }));


        public MotionHardwarePreset SelectedPreset
        {
            get => (MotionHardwarePreset)GetValue(SelectedPresetProperty);
            set => SetValue(SelectedPresetProperty, value);
        }

        /// <summary>
        /// Enables OK from the number of selected presets, not from SelectedPreset.
        /// </summary>
        private void SelectedPresetChanged()
        {
            IsOkEnabled = SelectedPresets.Count > 0;
        }

        /// <summary>
        /// Drops any current selection and search. A null Presets value yields an empty list.
        /// </summary>
        private void RefreshItems()
        {
            ResetSearch();
            ShowCompatiblePresets = true;
            PresetItems.Clear();
            SelectedPresets.Clear();
            SelectedPresetItems.Clear();

            foreach (var preset in Presets ?? Enumerable.Empty<MotionHardwarePreset>())
            {
                var presetItem = new PresetSelectionItem(preset);
                PresetItems.Add(presetItem);
            }

            UpdateCompatibility();
        }

        /// <summary>
        /// Accepts presets in the order given, each only if it fits with those already accepted.
        /// For example, with [A, B, C] where C cannot combine with A and B, C is skipped. The
        /// compatible list is shown only when nothing was accepted.
        /// </summary>
        internal void SetSelectedPresets(IEnumerable<MotionHardwarePreset> presets)
        {
            ResetSearch();
            SelectedPresets.Clear();
            SelectedPresetItems.Clear();

            foreach (var preset in presets ?? Enumerable.Empty<MotionHardwarePreset>())
            {
                if (!IsCompatible(preset, SelectedPresets))
                    continue;

                AddSelectedPreset(preset);
            }

            SelectedPreset = SelectedPresets.FirstOrDefault();
            ShowCompatiblePresets = SelectedPresets.Count == 0;
            UpdateCompatibility();
            SelectedPresetChanged();
        }

        /// <summary>
        /// Adds to both parallel lists together, so their indexes stay aligned.
        /// </summary>
        private void AddSelectedPreset(MotionHardwarePreset preset)
        {
            SelectedPresets.Add(preset);
            SelectedPresetItems.Add(new PresetSelectionItem(preset) { IsSelected = true });
        }

        /// <summary>
        /// Re-checks every item against the whole current selection. The count includes compatible
        /// items hidden by the search, so the messages can tell "nothing fits" from "nothing
        /// matches the search".
        /// </summary>
        private void UpdateCompatibility()
        {
            CompatiblePresetItems.Clear();
            int compatiblePresetCount = 0;

            foreach (var item in PresetItems)
            {
                item.IsCompatible = IsCompatible(item.Preset, SelectedPresets);
                if (item.IsCompatible)
                    compatiblePresetCount++;

                if (item.IsCompatible && MatchesSearch(item.Preset)) {
                    CompatiblePresetItems.Add(item);
                }
            }

            // With an empty selection this stays false even if no preset is compatible on its own.
            // With two presets selected and none able to join them, it is true and
            // CanAddAnotherPreset is false.
            ShowNoCompatiblePresetMessage = SelectedPresets.Count > 0 && compatiblePresetCount == 0;
            ShowNoSearchResultsMessage = compatiblePresetCount > 0
                && CompatiblePresetItems.Count == 0
                && !string.IsNullOrWhiteSpace(presetSearchText);
            CanAddAnotherPreset = SelectedPresets.Count > 0 && compatiblePresetCount > 0;
            UpdateTwoDofPrimaryChoice();
        }

        /// <summary>
        /// Every space-separated term must occur, ignoring case, somewhere in "Brand Name Comment".
        /// For example, "acme pro" matches when both words appear, in any field and in any order.
        /// Blank text matches everything.
        /// </summary>
        private bool MatchesSearch(MotionHardwarePreset preset)
        {
            var searchTerms = presetSearchText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (searchTerms.Length == 0)
                return true;

            var searchableText = $"{preset.Brand} {preset.Name} {preset.Comment}";
            return searchTerms.All(term => searchableText.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void PresetSearch_FilterChanged(object sender, string searchText)
        {
            // A null search text is treated as empty, so MatchesSearch can split it safely.
            presetSearchText = searchText ?? string.Empty;
            UpdateCompatibility();
        }

        private void ResetSearch()
        {
            presetSearchText = string.Empty;
            // The null check lets this run before the named search element has been connected.
            if (PresetSearch != null)
                PresetSearch.Text = string.Empty;
        }

        /// <summary>
        /// Offers the primary choice only when exactly two selected items are 2-DOF and no selected
        /// preset has primary geometry that cannot serve as secondary. Otherwise every primary flag
        /// is cleared.
        /// </summary>
        private void UpdateTwoDofPrimaryChoice()
        {
            var twoDofItems = SelectedPresetItems.Where(item => item.IsTwoDof).ToList();
            bool hasPrimaryOnlyPreset = SelectedPresets.Any(preset => preset.HasPrimaryGeometry(MotionTarget.Primary)
                    && !preset.CanUsePrimaryGeometryAsSecondary());
            ShowTwoDofPrimaryChoice = twoDofItems.Count == 2 && !hasPrimaryOnlyPreset;

            if (!ShowTwoDofPrimaryChoice)
            {
                foreach (var presetItem in SelectedPresetItems)
                    presetItem.IsPrimaryTwoDof = false;

                return;
            }

            // Keeps the user's earlier choice if one exists, otherwise defaults to the first 2-DOF
            // item, so exactly one item ends up flagged.
            var primaryTwoDof = twoDofItems.FirstOrDefault(item => item.IsPrimaryTwoDof)
                ?? twoDofItems.First();
            foreach (var twoDofItem in twoDofItems)
                twoDofItem.IsPrimaryTwoDof = ReferenceEquals(twoDofItem, primaryTwoDof);
        }

        /// <summary>
        /// Append yields a new sequence and leaves the selection unchanged. The created layout is
        /// discarded, since only success matters here. With nothing selected, the candidate is
        /// tested alone.
        /// </summary>
        private static bool IsCompatible(
            MotionHardwarePreset candidate,
            IEnumerable<MotionHardwarePreset> selectedPresets)
        {
            return MotionHardwarePresetCombinationLayout.TryCreate(
                selectedPresets.Append(candidate),
                out _);
        }

        private void SelectPreset_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext identifies the item. Clicks on incompatible items
            // are ignored.
            if ((sender as FrameworkElement)?.DataContext is not PresetSelectionItem item)
                return;

            if (!item.IsCompatible)
                return;

            AddSelectedPreset(item.Preset);
            SelectedPreset = SelectedPresets.FirstOrDefault();
            // Clears the search after an add, so the next compatibility list starts unfiltered.
            ResetSearch();
            UpdateCompatibility();
            SelectedPresetChanged();
            // Hides the list after each add. AddAnotherPreset_Click shows it again.
            ShowCompatiblePresets = false;
            ScrollToTop();
        }

        private void RemovePreset_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not PresetSelectionItem selectedItem)
                return;

            // The item is located in SelectedPresetItems, and the same index is then removed from
            // SelectedPresets, which relies on the two lists staying parallel.
            int index = SelectedPresetItems.IndexOf(selectedItem);
            if (index < 0)
                return;

            SelectedPresetItems.RemoveAt(index);
            SelectedPresets.RemoveAt(index);

            SelectedPreset = SelectedPresets.FirstOrDefault();
            UpdateCompatibility();
            SelectedPresetChanged();
            if (SelectedPresets.Count == 0) {
                ShowCompatiblePresets = true;
                ScrollToTop();
            }
        }

        private void AddAnotherPreset_Click(object sender, RoutedEventArgs e)
        {
            ShowCompatiblePresets = true;
            // Queued at Loaded priority, so it runs after the layout pass that making the list
            // visible triggers, once the header can be scrolled to.
            Dispatcher.BeginInvoke(new Action(() => CompatiblePresetsHeader.BringIntoView()), DispatcherPriority.Loaded);

        }

        private void ScrollToTop()
        {
            // Deferred the same way, so scrolling happens after the content changes have been laid
            // out.
            Dispatcher.BeginInvoke(new Action(() => PresetsScrollViewer.ScrollToTop()), DispatcherPriority.Loaded);
        }

        private void PrimaryTwoDof_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores items that are already primary and clicks made while the choice is hidden.
            // When the choice is shown, exactly two 2-DOF items exist, so the Min below has
            // entries to work on.
            if ((sender as FrameworkElement)?.DataContext is not PresetSelectionItem item
                || item.IsPrimaryTwoDof
                || !ShowTwoDofPrimaryChoice)
                return;

            // Moves the chosen item to the position of the first 2-DOF item. For example, with
            // [X(2-DOF), Y, Z(2-DOF)], checking Z gives targetIndex 0 and itemIndex 2, and Move(2,
            // 0) yields [Z, X, Y] in both lists.
            int targetIndex = SelectedPresetItems
                .Select((presetItem, index) => new { presetItem, index })
                .Where(entry => entry.presetItem.IsTwoDof)
                .Min(entry => entry.index);

            int itemIndex = SelectedPresetItems.IndexOf(item);
            if (itemIndex != targetIndex)
            {
                SelectedPresetItems.Move(itemIndex, targetIndex);
                SelectedPresets.Move(itemIndex, targetIndex);
            }

            foreach (var presetItem in SelectedPresetItems)
                presetItem.IsPrimaryTwoDof = ReferenceEquals(presetItem, item);

            // After the move the chosen preset may now be first, so SelectedPreset and
            // compatibility are refreshed.
            SelectedPreset = SelectedPresets.FirstOrDefault();
            UpdateCompatibility();
        }

        private void ConfirmSelection_Click(object sender, RoutedEventArgs e)
        {
            // Confirms through the dialog's OK path, since the OK button itself is hidden.
            Dialog.SimulateOk();
        }

        private void ConfigureManually_Click(object sender, RoutedEventArgs e)
        {
            ConfigureManually = true;
            // Closes as Cancel, with ConfigureManually set, rather than returning a selection.
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
