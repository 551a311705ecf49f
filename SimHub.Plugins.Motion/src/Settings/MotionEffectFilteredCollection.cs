/*
 * Keeps a live, filtered view of a motion profile's effects, narrowed by an optional category set,
 * an optional motion target, current-game availability and platform availability, and exposes
 * counts, a summary line, a per-category gain and display texts for a UI to bind to. The
 * constructor subscribes to the profile's effect list, property changes, gain updates and geometry
 * updates, then calls Refresh. Refresh hooks each effect and its settings, rebuilds View in
 * profile order and recomputes the counts. Later changes come back through Effect_PropertyChanged,
 * which either refreshes fully or only updates the affected count. Most setters raise
 * PropertyChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Simhub.Plugins.Motion;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using TaltaZa.Extensions;

namespace Simhub.Plugins.Motion.Settings
{
    public sealed class MotionEffectFilteredCollection : INotifyPropertyChanged
    {
        /// <summary>
        /// Null means effects of any target pass the filter.
        /// </summary>
        private MotionTarget? mMotionTarget;
        private string _collectionTitle;
        private string _collectionSubTitle;
        private string mCollectionIcon;
        /// <summary>
        /// Key into the shared expanded-categories dictionary, built once in the constructor; "any"
        /// when no category set was given.
        /// </summary>
        private string categoryKey;
        /// <summary>
        /// Null means every category matches, while an empty set matches none.
        /// </summary>
        private HashSet<MotionCategory> categorySet;
        private int _expandedEffectsCount;
        private int _enabledEffectsCount;
        private CategoryGain _gainSettings;
        /// <summary>
        /// When set, these providers take priority over the fixed icon and subtitle.
        /// </summary>
        private Func<string> mDynamicIconProvider;
        private Func<string> mCollectionSubTitleProvider;
        private double _iconMaxHeight = 30;
        private double _iconOpacity = 0.8;

        #region Public properties
        public event EventHandler CollectionRefreshed;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds the matching effects in the same order as Model.Effects; Refresh edits it in
        /// place, so bindings keep the same collection instance.
        /// </summary>
        [JsonIgnore] public ObservableCollection<IMotionEffect> View { get; } = new ObservableCollection<IMotionEffect>();

        public MotionTarget? MotionTarget
        {
            get => mMotionTarget;
            set
            {
                if (mMotionTarget == value) return;
                mMotionTarget = value;
                OnPropertyChanged(nameof(MotionTarget));
            }
        }

        public string CollectionTitle
        {
            get => _collectionTitle;
            set
            {
                if (string.Equals(_collectionTitle, value, StringComparison.Ordinal)) return;
                _collectionTitle = value;
                OnPropertyChanged(nameof(CollectionTitle));
            }
        }

        public string CollectionSubTitle
        {
            get => _collectionSubTitle;
            set
            {
                if (string.Equals(_collectionSubTitle, value, StringComparison.Ordinal)) return;
                _collectionSubTitle = value;
                // The display subtitle is raised as well because it falls back to this value.
                OnPropertyChanged(nameof(DisplayCollectionSubTitle));
                OnPropertyChanged(nameof(CollectionSubTitle));
            }
        }

        /// <summary>
        /// The provider's result wins, and a null result falls back to the fixed subtitle.
        /// </summary>
        public string DisplayCollectionSubTitle => CollectionSubTitleProvider?.Invoke() ?? CollectionSubTitle;

        public string DisplayCollectionIcon => DynamicIconProvider?.Invoke() ?? DefaultIcon;

        public string DefaultIcon
        {
            // The getter is private, so readers go through DisplayCollectionIcon, which applies
            // the provider first.
            private get => mCollectionIcon;
            set
            {
                if (string.Equals(mCollectionIcon, value, StringComparison.Ordinal)) return;
                mCollectionIcon = value;
                OnPropertyChanged(nameof(DisplayCollectionIcon));
                OnPropertyChanged(nameof(DefaultIcon));
            }
        }

        public double IconMaxHeight
        {
            get => _iconMaxHeight;
            set
            {
                if (_iconMaxHeight == value) return;
                _iconMaxHeight = value;
                OnPropertyChanged(nameof(IconMaxHeight));
            }
        }

        public double IconOpacity
        {
            get => _iconOpacity;
            set
            {
                if (_iconOpacity == value) return;
                _iconOpacity = value;
                OnPropertyChanged(nameof(IconOpacity));
            }
        }

        /// <summary>
        /// Gives 0 when no category set exists; with several categories it is whichever one the set
        /// enumerates first.
        /// </summary>
        public int CollectionId => (int?)categorySet?.FirstOrDefault() ?? 0;

        [JsonIgnore] public MotionEffectsProfile Model { get; }
        public bool CurrentGameOnly { get; }
        public bool AssignCollection { get; }

        [JsonIgnore]
        public string Resume => $"{View.Count(i => i.SettingsBase.IsEnabled)} / {View.Count} effects enabled";

        [JsonIgnore]
        public bool IsExpanded
        {
            get
            {
                // With no UI-state store every collection reports itself expanded.
                if (Model?.Settings?.MotionUIState?.ExpandedEffectCategories == null)
                    return true;

                // Reads and writes here both lock the dictionary instance, and a missing key
                // counts as expanded.
                lock (Model.Settings.MotionUIState.ExpandedEffectCategories)
                    return Model?.Settings?.MotionUIState?.ExpandedEffectCategories?.GetValueOrDefault(categoryKey, true) ?? true;
            }
            set
            {
                // Compares through the getter, so an unchanged value writes nothing; when the
                // store is missing the new value is dropped and no event is raised.
                if (IsExpanded == value) return;
                if (Model?.Settings?.MotionUIState?.ExpandedEffectCategories == null)
                    return;
                lock (Model.Settings.MotionUIState.ExpandedEffectCategories)
                    Model.Settings.MotionUIState.ExpandedEffectCategories[categoryKey] = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        [JsonIgnore]
        public bool HasExpandedEffects => ExpandedEffectsCount > 0;
        [JsonIgnore]
        public bool HasEnabledEffects => EnabledEffectsCount > 0;
        [JsonIgnore]
        public int ExpandedEffectsCount
        {
            get => _expandedEffectsCount;
            private set
            {
                if (_expandedEffectsCount == value) return;
                _expandedEffectsCount = value;
                // The derived flag is raised first because it reads this count.
                OnPropertyChanged(nameof(HasExpandedEffects));
                OnPropertyChanged(nameof(ExpandedEffectsCount));
            }
        }
        [JsonIgnore]
        public int EnabledEffectsCount
        {
            get => _enabledEffectsCount;
            private set
            {
                if (_enabledEffectsCount == value) return;
                _enabledEffectsCount = value;
                OnPropertyChanged(nameof(HasEnabledEffects));
                OnPropertyChanged(nameof(EnabledEffectsCount));
            }
        }

        [JsonIgnore]
        public CategoryGain Gain
        {
            get => _gainSettings;
            private set
            {
                // Null is allowed, and equal instances skip the notification.
                if (object.Equals(_gainSettings, value)) return;
                _gainSettings = value;
                OnPropertyChanged(nameof(Gain));
            }
        }

        public Func<string> DynamicIconProvider
        {
            get => mDynamicIconProvider;
            internal set
            {
                // Delegate equality compares target and method, so reassigning the same lambda
                // instance raises nothing.
                if (object.Equals(mDynamicIconProvider, value)) return;
                mDynamicIconProvider = value;
                OnPropertyChanged(nameof(DisplayCollectionIcon));
                OnPropertyChanged(nameof(DynamicIconProvider));
            }
        }

        /// <summary>
        /// Gives the geometry part (with its settings) that these effects drive, null when none.
        /// </summary>
        public Func<SimHub.Plugins.Motion.Geometry.IMotionGeometryItem> GeometrySettingsProvider { get; internal set; }

        [JsonIgnore]
        public SimHub.Plugins.Motion.Geometry.IMotionGeometryItem GeometrySettings => GeometrySettingsProvider?.Invoke();

        public Func<string> CollectionSubTitleProvider
        {
            get => mCollectionSubTitleProvider;
            internal set
            {
                if (object.Equals(mCollectionSubTitleProvider, value)) return;
                mCollectionSubTitleProvider = value;
                OnPropertyChanged(nameof(DisplayCollectionSubTitle));
                OnPropertyChanged(nameof(CollectionSubTitleProvider));
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Passing null to the params overload yields a null category array, so this collection
        /// matches every category under the key "any".
        /// </summary>
        public MotionEffectFilteredCollection(MotionEffectsProfile model)
            : this(model, false, null)
        {
        }

        /// <summary>
        /// Forwards to the main constructor in its order, with currentGameOnly before
        /// assignCollection, and with no target or categories.
        /// </summary>
        public MotionEffectFilteredCollection(MotionEffectsProfile model, bool assignCollection, bool currentGameOnly)
            : this(model, currentGameOnly, assignCollection, null, null)
        {
        }

        public MotionEffectFilteredCollection(MotionEffectsProfile model, bool assignCollection, params MotionCategory[] motionCategories)
            : this(model, false, assignCollection, null, motionCategories)
        {
        }

        public MotionEffectFilteredCollection(MotionEffectsProfile model, MotionTarget motionTarget, bool assignCollection, params MotionCategory[] motionCategories)
            : this(model, false, assignCollection, motionTarget, motionCategories)
        {
        }

        public MotionEffectFilteredCollection(MotionEffectsProfile model, bool currentGameOnly, bool assignCollection, MotionTarget? motionTarget, params MotionCategory[] motionCategories)
        {
            // The target is set first because the initial gain lookup below reads it.
            MotionTarget = motionTarget;
            if (model == null)
                throw new ArgumentNullException(nameof(model));
            if (model.Effects == null)
                throw new InvalidOperationException("Model must expose Effects collection.");

            // Duplicate categories collapse, and an empty params array makes a non-null empty set
            // that filters out every effect.
            categorySet = motionCategories != null ? new HashSet<MotionCategory>(motionCategories) : null;
            // The key is order-independent: categories whose values are 3 and 1 both give "1;3".
            categoryKey = categorySet == null ? "any" : string.Join(";", categorySet.OrderBy(i => i).Select(i=> ((int)i).ToString()));

            // This removes afterwards any filtered effect in the list
            model.Effects.CollectionChanged += (_, e) => Refresh();
            // Model has to be assigned before the gain lookup and the first Refresh, which both
            // read it.
            Model = model;
            CurrentGameOnly = currentGameOnly;
            AssignCollection = assignCollection;

            model.PropertyChanged += Effect_PropertyChanged;
            model.ProfileSettings.OnGainsUpdated += ProfileSettings_OnGainsUpdated;
            model.GeometryUpdated += Model_GeomeryUpdated;
            // Calling the handler directly sets the initial Gain without waiting for a gains
            // update.
            ProfileSettings_OnGainsUpdated(this, EventArgs.Empty);

            Refresh();
        }

        private void Model_GeomeryUpdated(object sender, EventArgs e)
        {
            // Geometry changes can change what the provider delegates return, so both display
            // properties are re-announced.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayCollectionSubTitle)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayCollectionIcon)));
        }

        private void ProfileSettings_OnGainsUpdated(object sender, EventArgs e)
        {
            // Only a single-category collection gets a gain; otherwise Gain keeps its previous
            // value, null at first. A null target uses the default MotionTarget.
            if (categorySet?.Count == 1) Gain = Model.ProfileSettings.GetGain(categorySet.First(), MotionTarget.GetValueOrDefault());
        }
        #endregion

        private bool Filter(object obj)
        {
            // Null entries and non-effects fail the type test and are rejected.
            if (!(obj is IMotionEffect i)) return false;
            bool categoryMatches = categorySet == null || categorySet.Contains(i.MotionCategory);
            bool gameMatches = !CurrentGameOnly || i.AvailableOnCurrentGame;
            // Without a target any effect passes; with one, only an exact target match does.
            bool filterMatches = MotionTarget == null || i.MotionTarget == MotionTarget.GetValueOrDefault() && MotionTarget != null;
            // ShowAllEffects on the profile lets effects unavailable on this platform through.
            bool platformMatches = i.IsAvailableOnCurrentPlatform || Model.ShowAllEffects;
            return categoryMatches && gameMatches && filterMatches && platformMatches;
        }

        public void Refresh()
        {
            // Detaching before attaching keeps exactly one subscription per effect and settings
            // object, however often Refresh runs.
            foreach (var effect in Model.Effects)
            {
                if (effect == null) continue;
                effect.PropertyChanged -= Effect_PropertyChanged;
                effect.PropertyChanged += Effect_PropertyChanged;
                effect.SettingsBase.PropertyChanged -= Effect_PropertyChanged;
                effect.SettingsBase.PropertyChanged += Effect_PropertyChanged;
            }
                var effects = Model.Effects.Where(i => Filter(i)).ToList();
                // After this removal View holds only effects that still match, so it is never
                // longer than the list being copied below.
                View.RemoveAll(i => !effects.Contains(i));
                // Example: View [A,B,C] and matches [A,C,D]: B is removed, positions 0 and 1
                // already hold A and C, and D is appended.
                for (int i = 0; i < effects.Count; i++)
                {
                    if (i < View.Count)
                    {
                        if (View[i] != effects[i])
                            View[i] = effects[i];
                    }
                    else
                        View.Add(effects[i]);

                    // Each matching effect points back to this collection; an effect matching
                    // several collections keeps the one refreshed last.
                    effects[i].LogicalCollection = this;
                }
            // Counts are recomputed only after View has settled.
            UpdateHasExpandedEffects();
            UpdateEnabledEffects();
            OnPropertyChanged(nameof(Resume));
            // Listeners get CollectionRefreshed after all property notifications of this pass.
            CollectionRefreshed?.Invoke(this, EventArgs.Empty);
        }

        private void Effect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This name arrives from the profile itself, via the model.PropertyChanged
            // subscription, and changes the platform part of the filter.
            if (e.PropertyName == "ShowAllEffects")
            {
                Refresh();
            }
            else if (e.PropertyName == "IsEnabled")
            {
                // IsEnabled comes from each effect's settings object and only changes the enabled
                // count and summary, not membership.
                UpdateEnabledEffects();
                OnPropertyChanged(nameof(Resume));
            }
            else if (e.PropertyName == nameof(IMotionEffect.IsExpanded))
                UpdateHasExpandedEffects();
            else if (e.PropertyName == nameof(IMotionEffect.AvailableOnCurrentGame) && CurrentGameOnly)
                Refresh();
            else if (e.PropertyName == nameof(IMotionEffect.IsAvailableOnCurrentPlatform))
                Refresh();
        }

        private void UpdateEnabledEffects()
        {
            // Counts only effects in View, so filtered-out effects never add to it.
            EnabledEffectsCount = View.Count(i => i.SettingsBase.IsEnabled);
        }

        private void UpdateHasExpandedEffects()
        {
            ExpandedEffectsCount = View.Count(i => i.IsExpanded);
        }

        internal void CollapseAll()
        {
            // Only effects currently in View are collapsed.
            foreach (var item in View)
                item.IsExpanded = false;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
