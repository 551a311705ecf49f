/*
 * Shows a dialog for picking ShakeIt effect factories from the given settings and reports the
 * choice through the OK event. The constructor creates the Model and builds the first list.
 * UpdateView rebuilds the list whenever the search text or the compatibility toggle changes, and
 * `lastFilter` keeps the search text between those two triggers. The list holds either all
 * factories or only those for the current game, narrowed by a case-insensitive text match and
 * grouped by effect group. Save, a double-click and Add All each raise OK and close the dialog.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// Interaction logic for EffectPicker.xaml
    /// </summary>
    public partial class EffectPicker : SHDialogContentBase
    {
        ShakeItSettings settings;

        /// <summary>
        /// Remembered so that toggling FilterCompatibleEffects reruns the search with the text
        /// already typed; null matches every effect.
        /// </summary>
        string lastFilter = null;

        /// <summary>
        /// Defaults to true, so the list starts limited to the current game's effects; every change
        /// reruns UpdateView through CompatibilityChanged.
        /// </summary>
        public static readonly DependencyProperty FilterCompatibleEffectsProperty = DependencyProperty.Register("FilterCompatibleEffects", typeof(bool), typeof(EffectPicker), new PropertyMetadata(true, CompatibilityChanged));
        public bool FilterCompatibleEffects
        {
            get { return (bool)GetValue(FilterCompatibleEffectsProperty); }
            set { SetValue(FilterCompatibleEffectsProperty, value); }
        }

        public static readonly DependencyProperty CurrentGameProperty = DependencyProperty.Register("CurrentGame", typeof(SupportedGameManager), typeof(EffectPicker), new PropertyMetadata(null));
        public SupportedGameManager CurrentGame
        {
            get { return (SupportedGameManager)GetValue(CurrentGameProperty); }
            set { SetValue(CurrentGameProperty, value); }
        }

        public EffectPickerModel Model { get; }

        private static void CompatibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = d as EffectPicker;
            picker.UpdateView();
        }

        public EffectPicker()
        {
            InitializeComponent();
        }

        public EffectPicker(ShakeItSettings settings)
        {
            this.settings = settings;
            // Model must exist before UpdateView, because UpdateView writes its Groups and View.
            InitializeComponent();
            Model = new EffectPickerModel();
            CurrentGame = PluginManager.Instance.GameDescription;
            UpdateView();
            this.DataContext = Model;
        }

        private void UpdateView()
        {
            UpdateView(lastFilter);
        }

        private void TxtSearch_FilterChanged(object sender, string e)
        {
            lastFilter = e;
            UpdateView(e);
        }

        public void UpdateView(string filter)
        {
            ObservableCollection<EffectInfo> groups = new ObservableCollection<EffectInfo>();
            // Compatible mode asks the settings for the current game's factories; otherwise every
            // factory is listed.
            IEnumerable<EffectFactory> source = FilterCompatibleEffects ? settings.GetEffectsFactoriesForCurrentGame() : settings.EffectFactories;
            // Sorted by EffectOrder, then by the group's default-language text, so groups with
            // equal order appear alphabetically.
            foreach (var effect in source.OrderBy(i => i.EffectOrder).ThenBy(i => i.Group.GetDefaultLanguageString()))
            {
                // An effect is kept if the search text appears in its group, name or description;
                // for example "rpm" keeps an effect named "Engine RPM".
                if (Filter(filter, effect.Group) || Filter(filter, effect.Name) || Filter(filter, effect.Description))
                    groups.Add(new EffectInfo() { EffectFactory = effect, CategoryGroupInfo = new CategoryGroupInfo() { Name = effect.Group, Order = effect.EffectOrder } });
            }

            // Grouping uses CategoryGroup, which merges items whose group names have the same
            // text, because each EffectInfo gets its own CategoryGroupInfo instance.
            ICollectionView view = CollectionViewSource.GetDefaultView(groups);
            view.GroupDescriptions.Clear();
            view.GroupDescriptions.Add(new CategoryGroup());

            Model.Groups = groups;
            Model.View = view;
        }

        private bool Filter(string input, WelraLix.ITranslatableString value)
        {
            // Both sides are lowercased and nulls become "", so a null or empty search matches
            // every value. A null value only matches an empty search.
            return (value?.Value ?? "").ToLower().Contains((input ?? "").ToLower());
        }

        /// <summary>
        /// Carries the chosen factories: one for Save or a double-click, and all of
        /// settings.EffectFactories for Add All.
        /// </summary>
        public event EventHandler<List<EffectFactory>> OK;

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, Save does nothing and the dialog stays open.
            if (lstEffects.SelectedItem != null)
            {
                OK?.Invoke(sender, new List<EffectFactory> { (lstEffects.SelectedItem as EffectInfo).EffectFactory });
                Close();
            }
        }

        private void AddAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Sends every factory in the settings, ignoring both the search text and the
            // compatibility filter.
            OK?.Invoke(sender, this.settings.EffectFactories.ToList());
            this.Close();
        }

        private void item_Click(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click picks the item; single clicks just select it.
            if (e.ClickCount == 2)
            {
                OK?.Invoke(sender, new List<EffectFactory> { (lstEffects.SelectedItem as EffectInfo).EffectFactory });
                Close();
            }
        }
    }
}
