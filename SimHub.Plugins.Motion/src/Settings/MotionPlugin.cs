/*
 * Holds one motion profile: its effect list, global profile settings, named presets and saved
 * revisions, and keeps them in step for the settings UI. Changes to profile settings invalidate a
 * cached running copy that GetRunningSettings rebuilds on demand, except for gain, crash sound and
 * smoothing edits. Preset selection, effect isolation and revision state are pushed to every
 * effect whenever the effect list, the active preset or an isolation flag changes. Edits to
 * settings or effects trigger a debounced comparison against the newest revision, which drives
 * CanUndoToLastRevision and CanSaveRevision. Effects are also grouped into filtered views per
 * platform or axis for display.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.DataCorePluginProperties;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Builtin;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.Booster;
using SimHub.Plugins.Motion.Remote;
using SimHub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.State;
using SimHub.Plugins.Motion.Windows.Settings.Motion.Effects;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;

namespace Simhub.Plugins.Motion.Settings
{
    public class MotionEffectsProfile : SimHub.Plugins.ProfilesCommon.ProfileBase<MotionEffectsProfile, MotionDevice>
    {
        private bool _showDefaultPreset;
        private string _activePresetCode;
        private ProfileSettings _runningProfileSettings;
        private bool _hasChildGains;
        private bool _canUndoToLastRevision;
        private bool _canSaveRevision;
        private bool _hasFocusedEffects;
        private GameReaderCommon.Feedback.FeedbackCapabilities _feedbackCapabilities;

        public bool ShowDefaultPreset
        {
            get => _showDefaultPreset;
            set
            {
                if (_showDefaultPreset == value) return;
                _showDefaultPreset = value;
                RaisePropertyChanged(this, nameof(ShowDefaultPreset));
            }
        }

        /// <summary>
        /// Yields the built-in default preset first when ShowDefaultPreset is on, then the user
        /// presets in collection order; the sequence is rebuilt on every enumeration.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ProfilePreset> VisiblePresets 
        {
            get
            {
                if (ShowDefaultPreset)
                    yield return DefaultPreset;

                foreach (var p in ProfilePresets)
                {
                    yield return p;
                }
            }
        }

        /// <summary>
        /// Forwards the device to every effect; the profile keeps no platform state of its own.
        /// </summary>
        public void UpdateCurrentPlatform(MotionDevice device)
        {
            foreach (var effect in Effects)
            {
                effect.UpdateCurrentPlatform(device);
            }
        }

        [JsonIgnore]
        public bool ShowAllEffects => Settings?.PowerFeatures?.ShowPlatformUnsupportedEffects ?? false;

        /// <summary>
        /// These flags read the current power feature settings and have no change tracking of their
        /// own, so the Show*Changed methods below must be called to refresh bindings.
        /// </summary>
        [JsonIgnore]
        public bool ShowRevisionsModule => Settings?.PowerFeatures?.EnableProfileRevisions ?? false;
        /// <summary>
        /// Stays visible once any preset exists, even with the feature turned off, so existing
        /// presets can still be reached.
        /// </summary>
        [JsonIgnore]
        public bool ShowPresetsModule => (Settings?.PowerFeatures?.EnableProfilePresets ?? false) || this.ProfilePresets.Count > 0;

        /// <summary>
        /// Only the code of the selected preset is persisted; ActivePreset resolves it back to an
        /// object. Ordinal comparison means codes differing only in case count as different.
        /// </summary>
        [JsonProperty]
        string ActivePresetCode
        {
            get => _activePresetCode;
            set
            {
                if (string.Equals(_activePresetCode, value, StringComparison.Ordinal)) 
                    return;

                _activePresetCode = value;
                OnActivePresetChanged();
                RaisePropertyChanged(this, nameof(ActivePreset));
                RaisePropertyChanged(this, nameof(ActivePresetCode));
            }
        }

        /// <summary>
        /// Resolves the stored code against the visible presets and falls back to the first visible
        /// one, so a stale or unknown code still yields a preset. Example: presets with codes "a"
        /// and "b", default hidden, stored code "x" gives the "a" preset; with the default shown
        /// and a null code, the default preset matches because its Code is also null. Returns null
        /// only when nothing is visible.
        /// </summary>
        [JsonIgnore]
        public ProfilePreset ActivePreset
        {
            get => VisiblePresets.FirstOrDefault(i => i.Code == ActivePresetCode) ?? VisiblePresets.FirstOrDefault();
            set
            {
                if (Equals(ActivePreset, value)) return;
                // Assigning the code already propagates to effects and raises notifications when
                // the code differs; the following lines propagate and notify again regardless.
                ActivePresetCode = value?.Code;
                OnActivePresetChanged();
                RaisePropertyChanged(this, nameof(ActivePreset));
            }
        }

        /// <summary>
        /// Pushes the resolved preset to each effect, then recomputes isolation muting because each
        /// effect's settings are reapplied there.
        /// </summary>
        public void OnActivePresetChanged()
        {
            var preset = ActivePreset;
            foreach (var effect in Effects)
            {
                effect.ActivePreset = preset;
            }
            UpdateIsolatedEffects();
        }

        public ObservableCollection<ProfilePreset> ProfilePresets { get; } = new ObservableCollection<ProfilePreset>();
        /// <summary>
        /// Its null Code is what lets a null ActivePresetCode select it.
        /// </summary>
        ProfilePreset DefaultPreset = new ProfilePreset() { Name = "Default", Code = null };

        public FineBoosterSettings FineBoosterSettings { get; } = new FineBoosterSettings();

        public ObservableCollection<ProfileRevision> Revisions { get; } = new ObservableCollection<ProfileRevision>();

        public event EventHandler OnProfileSettingsChanged;

        /// <summary>
        /// After notifying geometry listeners, recomputes HasChildGains through the same path used
        /// for gain updates.
        /// </summary>
        internal void RaiseGeometryUpdated()
        {
            GeometryUpdated?.Invoke(this, EventArgs.Empty);
            ProfileSettings_OnGainsUpdated(this, EventArgs.Empty);
        }

        public event EventHandler GeometryUpdated;

        /// <summary>
        /// Reversed view over Revisions built in the constructor; the comparison logic treats the
        /// last item of Revisions as the newest.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<ProfileRevision> ReversedRevisions { get; }


        /// <summary>
        /// Takes JSON clones of effects, settings and presets so later edits to the live objects do
        /// not alter the snapshot. CreatedAt uses local time.
        /// </summary>
        public ProfileRevision ToProfileRevision()
        {
            return new ProfileRevision()
            {
                Effects = Effects.Select(i => i.JsonCloneSimple()).ToList(),
                ProfileSettings = ProfileSettings.JsonCloneSimple(),
                Presets = ProfilePresets.ToList().JsonCloneSimple(),
                CreatedAt = DateTime.Now
            };
        }

        /// <summary>
        /// True when the running settings cache has been cleared and GetRunningSettings has not
        /// rebuilt it yet.
        /// </summary>
        public bool HasSettingsChanged()
        {
            return RunningProfileSettings == null;
        }

        void ApplyProfileSettings(string propName)
        {
            // Any property whose name contains neither "Gain" nor "CrashDetectionSound" and is not
            // "GlobalSmoothing" clears the cache. Example: "PitchGain" keeps the running copy,
            // "MaxSpeed" clears it. A null property name makes every test false, so the cache is
            // kept.
            if (!propName?.Contains("Gain") == true &&
                 !propName?.Contains("CrashDetectionSound") == true &&
                 propName != "GlobalSmoothing")
            {
                RunningProfileSettings = null;
            }

            // Runs for every property change, including the ones that keep the cache, so revision
            // state always reflects the edit.
            CheckRevisionsUndo();
        }

        public void ResetStates()
        {
            foreach (var effect in Effects)
            {
                effect.ResetStates();
            }
        }

        /// <summary>
        /// Cache of the settings copy in use; null means it must be rebuilt.
        /// </summary>
        [JsonIgnore]
        ProfileSettings RunningProfileSettings
        {
            get => _runningProfileSettings;
            set
            {
                if (Equals(_runningProfileSettings, value)) return;
                _runningProfileSettings = value;
                RaisePropertyChanged(this, nameof(RunningProfileSettings));
            }
        }

        /// <summary>
        /// Builds and caches a running copy lazily. OnProfileSettingsChanged fires before the copy
        /// is made, and only when a rebuild happens, so subscribers hear about it once per
        /// invalidation and not on every call.
        /// </summary>
        public ProfileSettings GetRunningSettings()
        {
            var settings = RunningProfileSettings;
            if (settings == null)
            {
                OnProfileSettingsChanged?.Invoke(this, EventArgs.Empty);
                settings = ProfileSettings.GetRunningCopy();
                RunningProfileSettings = settings;
            }

            return settings;
        }

        public ProfileSettings ProfileSettings { get; } = new ProfileSettings();

        [JsonIgnore]
        public ObservableCollection<MotionEffectFilteredCollection> GroupsCollectionsAll { get; } = new ObservableCollection<MotionEffectFilteredCollection>();

        [JsonIgnore]
        public ObservableCollection<MotionEffectFilteredCollection> GroupsCollectionsMotion { get; } = new ObservableCollection<MotionEffectFilteredCollection>();

        /// <summary>
        /// Shared by CheckRevisionsUndo so bursts of edits collapse into one revision comparison.
        /// </summary>
        TaltaZa.WPF.DebounceDispatcher debounceDispatcher = new TaltaZa.WPF.DebounceDispatcher();

        public ObservableCollection<IMotionEffect> Effects { get; } = new ObservableCollection<IMotionEffect>();

        public MotionEffectsProfile()
        {
            // Hooking Effects before anything is added ensures every effect later inserted,
            // including by deserialization, gets wired to this profile.
            Effects.CollectionChanged += Effects_CollectionChanged;
            Revisions.CollectionChanged += Revisions_CollectionChanged;

            ProfileSettings.PropertyChanged += (s, e) => ApplyProfileSettings(e.PropertyName);
            ProfileSettings.ContinuousAngleSettings.PropertyChanged += (s, e) => ApplyProfileSettings(e.PropertyName);
            // ApplyProfileSettings already requests a revision check; the extra request is
            // absorbed by the 500 ms debounce.
            ProfileSettings.CenterOfRotationOffset.PropertyChanged += (s, e) =>
            {
                ApplyProfileSettings(e.PropertyName);
                CheckRevisionsUndo();
            };

            ReversedRevisions = new TaltaZa.WPF.ReversedObservableCollection<ProfileRevision>(Revisions);
            ProfilePresets.CollectionChanged += (s, e) =>
            {
                RaisePropertyChanged(this, nameof(VisiblePresets));
                RaisePropertyChanged(this, nameof(ActivePreset));
            };

            // Icon and subtitle for the platform groups come from the geometry only when the
            // target's base geometry is a primary geometry; otherwise the providers return null.
            PrimaryPlatormEffects = new MotionEffectFilteredCollection(
                this,
                MotionTarget.Primary,
                true,
                MotionCategory.MotionPrimaryPlatform
                )
            {
                CollectionTitle = "Main platform",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/3Dof2F2RPreview.png",
                DynamicIconProvider = () => Settings?.GetGeometry(MotionTarget.Primary)?.BaseGeometry?.IsPrimaryGeometry == true ? Settings?.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.BaseGeometry?.PreviewIcon : null,
                CollectionSubTitleProvider = () => Settings?.GetGeometry(MotionTarget.Primary)?.BaseGeometry?.IsPrimaryGeometry == true ? Settings?.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.PrimaryGeometryName : null,
                IconMaxHeight = 40
            };

            SecondaryPlatormEffects = new MotionEffectFilteredCollection(
                this,
                MotionTarget.Secondary,
                true,
                MotionCategory.MotionPrimaryPlatform
                )
            {
                CollectionTitle = "Secondary platform",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/3Dof2F2RPreview.png",
                DynamicIconProvider = () => Settings?.GetGeometry(MotionTarget.Secondary)?.BaseGeometry?.IsPrimaryGeometry == true ? Settings?.GeometryAggregator?.GetGeometry(MotionTarget.Secondary)?.BaseGeometry?.PreviewIcon : null,
                CollectionSubTitleProvider = () => Settings?.GetGeometry(MotionTarget.Secondary)?.BaseGeometry?.IsPrimaryGeometry == true ? Settings?.GeometryAggregator?.GetGeometry(MotionTarget.Secondary)?.PrimaryGeometryName : null,
                IconMaxHeight = 40
            };

            ExtraAxisSurgeEffects = new MotionEffectFilteredCollection(
                this,
                true,
                MotionCategory.MotionExtraAxisSurge
                )
            {
                CollectionTitle = "Surge",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSurge.png",
            };

            ExtraAxisHeaveEffects = new MotionEffectFilteredCollection(
                this,
                true,
                MotionCategory.MotionExtraAxisHeave
                )
            {
                CollectionTitle = "Heave",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHeave.png",
            };

            ExtraAxisSurgeSecondaryEffects = new MotionEffectFilteredCollection(
                this,
                true,
                MotionCategory.MotionExtraAxisSurgeSecondary
                )
            {
                CollectionTitle = "Secondary Surge",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSurge.png",
            };

            ExtraAxisSwayEffects = new MotionEffectFilteredCollection(
                this,
                true,
                MotionCategory.MotionExtraAxisSway
                )
            {
                CollectionTitle = "Sway",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSway.png",
            };

            ExtraAxisTractionLossEffects = new MotionEffectFilteredCollection(
                this,
                true,
                MotionCategory.MotionExtraAxisTractionLoss
                )
            {
                CollectionTitle = "Traction loss",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionDualTL.png",
                DynamicIconProvider = () => Settings?.TractionLossAxis?.PreviewIcon
            };

            BeltTensionerEffects = new MotionEffectFilteredCollection(
                this,
                true,
                MotionCategory.BeltTensioner
                )
            {
                CollectionTitle = "Belt tensioner",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/SeatBelt.png",
            };

            HapticsEffects = new MotionEffectFilteredCollection(
                this,
                true,
                MotionCategory.Haptic
                )
            {
                CollectionTitle = "Haptics",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png",
            };

            // Replaces the instances created by the property initializers; each group object is
            // shared between both lists.
            GroupsCollectionsAll = new ObservableCollection<MotionEffectFilteredCollection>()
            {
                PrimaryPlatormEffects,
                SecondaryPlatormEffects,
                ExtraAxisSurgeEffects,
                ExtraAxisSurgeSecondaryEffects,
                ExtraAxisHeaveEffects,
                ExtraAxisSwayEffects,
                ExtraAxisTractionLossEffects,
                BeltTensionerEffects,
                HapticsEffects
            };

            // Same groups minus belt tensioner and haptics, and it is the only list HasChildGains
            // inspects.
            GroupsCollectionsMotion = new ObservableCollection<MotionEffectFilteredCollection>()
            {
                PrimaryPlatormEffects,
                SecondaryPlatormEffects,

                ExtraAxisSurgeEffects,
                ExtraAxisSurgeSecondaryEffects,
                ExtraAxisHeaveEffects,
                ExtraAxisSwayEffects,
                ExtraAxisTractionLossEffects,
            };

            ProfileSettings.OnGainsValuesUpdated += ProfileSettings_OnGainsUpdated;
        }

        [JsonIgnore]
        public bool HasChildGains
        {
            get => _hasChildGains;
            private set
            {
                if (_hasChildGains == value) return;
                _hasChildGains = value;
                RaisePropertyChanged(this, nameof(HasChildGains));
            }
        }

        /// <summary>
        /// True when some motion group has a gain other than 100 and at least one effect in its
        /// view. Example: surge gain 80 with two effects gives true; gain 80 with an empty view, or
        /// gain 100, does not count.
        /// </summary>
        private void ProfileSettings_OnGainsUpdated(object sender, EventArgs e)
        {
            HasChildGains = GroupsCollectionsMotion.Any(i => i.Gain != null && i.Gain.Gain != 100 && i.View.Count > 0);
        }

        private void Revisions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CheckRevisionsUndo();
        }

        /// <summary>
        /// Every effect is revisited on each change, so handlers are removed before being added to
        /// keep one subscription per effect. Null entries are skipped here and removed in
        /// OnDeserialized.
        /// </summary>
        private void Effects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var effect in Effects.Where(i => i != null))
            {
                effect.IsIsolatedChanged -= SettingsBase_IsIsolatedChanged;
                effect.IsIsolatedChanged += SettingsBase_IsIsolatedChanged;

                effect.SettingsChanged -= Effect_SettingsChanged;
                effect.SettingsChanged += Effect_SettingsChanged;

                effect.ParentProfile = this;
                // New effects receive the current preset immediately instead of waiting for the
                // next preset change.
                effect.ActivePreset = ActivePreset;
            }

            // Child links are rebuilt over the whole list after any insertion or removal.
            ChildEffectLinker.LinkAll(Effects);
            CheckRevisionsUndo();
        }

        private void Effect_SettingsChanged(object sender, EventArgs e)
        {
            CheckRevisionsUndo();
        }

        /// <summary>
        /// Skipped while deserializing, since partially loaded state would give a meaningless
        /// comparison, and when Settings is null, because the comparison needs it.
        /// </summary>
        internal void CheckRevisionsUndo()
        {
            if (IsDeserializing)
                return;

            if (Settings == null)
                return;

            // Only the last request within 500 ms runs the comparison.
            debounceDispatcher.Debounce(500, (o) => CheckRevisionsUndoInternal());
        }

        /// <summary>
        /// Compares a fresh snapshot with the newest revision; undo and save are enabled together
        /// only when at least one change is reported. With no revisions, saving is allowed and undo
        /// is not.
        /// </summary>
        void CheckRevisionsUndoInternal()
        {
            if (Revisions.Any())
            {
                var changes = ToProfileRevision().Compare(Settings, Revisions.Last());
                CanUndoToLastRevision = changes.Any(i => i.Changed);
                CanSaveRevision = this.CanUndoToLastRevision;
            }
            else
            {
                this.CanUndoToLastRevision = false;
                this.CanSaveRevision = true;
            }
        }

        [JsonIgnore]
        public bool CanUndoToLastRevision
        {
            get => _canUndoToLastRevision;
            set
            {
                if (_canUndoToLastRevision == value) return;
                _canUndoToLastRevision = value;
                RaisePropertyChanged(this, nameof(CanUndoToLastRevision));
            }
        }

        [JsonIgnore]
        public bool CanSaveRevision
        {
            get => _canSaveRevision;
            set
            {
                if (_canSaveRevision == value) return;
                _canSaveRevision = value;
                RaisePropertyChanged(this, nameof(CanSaveRevision));
            }
        }

        [JsonIgnore]
        public MotionEffectFilteredCollection BeltTensionerEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection PrimaryPlatormEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection SecondaryPlatormEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection ExtraAxisSurgeEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection ExtraAxisHeaveEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection ExtraAxisSurgeSecondaryEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection ExtraAxisSwayEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection ExtraAxisTractionLossEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection HapticsEffects { get; }

        private void SettingsBase_IsIsolatedChanged(object sender, EventArgs e)
        {
            UpdateIsolatedEffects();
        }

        /// <summary>
        /// When any effect is isolated, every other effect is muted and the isolated ones stay
        /// live. Example: three effects with only B isolated mutes A and C; with none isolated
        /// nothing is muted. Each effect reapplies its settings so the new mute state takes effect.
        /// </summary>
        private void UpdateIsolatedEffects()
        {
            var isOneFocused = Effects.Any(i => i.SettingsBase.IsIsolated);

            foreach (var effect in this.Effects)
            {
                effect.SettingsBase.IsMutedByIsolatedEffect = !effect.SettingsBase.IsIsolated && isOneFocused;
                effect.ApplySettings();
            }

            HasFocusedEffects = isOneFocused;
        }

        public bool HasFocusedEffects
        {
            get => _hasFocusedEffects;
            private set
            {
                if (_hasFocusedEffects == value) return;
                _hasFocusedEffects = value;
                RaisePropertyChanged(this, nameof(HasFocusedEffects));
            }
        }

        /// <summary>
        /// Does not recompute muting itself; that follows from the IsIsolatedChanged subscriptions
        /// made when effects were added.
        /// </summary>
        public void UnfocusAllEffects()
        {
            foreach (var effect in Effects)
            {
                effect.SettingsBase.IsIsolated = false;
            }
        }

        public override System.Windows.Controls.Control ProfileContentControl { get => null; }

        [JsonIgnore]
        public GameReaderCommon.Feedback.FeedbackCapabilities FeedbackCapabilities
        {
            get => _feedbackCapabilities;
            internal set
            {
                if (Equals(_feedbackCapabilities, value)) return;
                _feedbackCapabilities = value;
                RaisePropertyChanged(this, nameof(FeedbackCapabilities));
            }
        }

        public override void CopyProfilePropertiesFrom(MotionEffectsProfile p)
        {
        }

        /// <summary>
        /// With no filter, profile settings are overwritten from the revision by JSON population
        /// and every effect is restored; with a filter, only effects of exactly that runtime type
        /// are restored and profile settings are left alone.
        /// </summary>
        internal void LoadRevision(ProfileRevision revision, Type effectFilter = null)
        {
            var revisionSetting = revision.ProfileSettings;
            // Saved so that loading an old revision does not change whether the revisions module
            // is shown.
            var showRevisionBack = ProfileSettings.ShowRevisionsModule;

            if (effectFilter == null)
                JsonConvert.PopulateObject(revisionSetting.ToJson(), ProfileSettings);

            foreach (var effect in Effects)
            {
                if (effectFilter != null && effect.GetType() != effectFilter) continue;
                // Effects are matched by runtime type, taking the first of that type in the
                // revision; effects absent from the revision keep their current settings.
                var orgeffect = revision.Effects.FirstOrDefault(i => i.GetType() == effect.GetType());
                if (orgeffect == null) continue;
                JsonConvert.PopulateObject(orgeffect.SettingsBase.ToJson(), effect.SettingsBase);
            }

            ProfileSettings.ShowRevisionsModule = showRevisionBack;
        }

        /// <summary>
        /// Switches away from a preset being deleted while it is still in the list, so the fallback
        /// picks another visible preset. Afterwards the active preset is set to null, so the getter
        /// resolves to the default preset or the first remaining one.
        /// </summary>
        internal void DeletePreset(ProfilePreset preset)
        {
            var wasActive = ActivePreset == preset;
            if (ActivePreset == preset)
                ActivePreset = VisiblePresets?.FirstOrDefault(i => i != preset);

            OnActivePresetChanged();

            ProfilePresets.Remove(preset);

            if (wasActive)
            {
                ActivePreset = null;
                OnActivePresetChanged();
            }

            // Each effect discards data stored under the deleted preset's code; this happens after
            // selection has moved off the preset.
            foreach (var effect in Effects)
            {
                effect.ClearPresetSettings(preset.Code);
            }
        }

        /// <summary>
        /// Drops the running copy so the next GetRunningSettings call rebuilds it from the current
        /// settings.
        /// </summary>
        internal void ApplySettings()
        {
            RunningProfileSettings = null;
        }

        internal void SetProfileDefaults(GameFamily gameFamily)
        {
            ProfileSettings.SetProfileDefaults(gameFamily);
        }

        public override void OnDeserialized()
        {
            // Nulls are removed before the base hook runs, so code reached from there does not see
            // empty entries.
            Effects.RemoveAll(i => i == null);

            base.OnDeserialized();
        }

        /// <summary>
        /// The new preset is added but not selected; OnActivePresetChanged pushes the current
        /// selection to effects again after the list change.
        /// </summary>
        internal void AddPreset(string value)
        {
            var p = new ProfilePreset()
            {
                Name = value
            };

            ProfilePresets.Add(p);
            OnActivePresetChanged();
        }

        internal void ShowPlatformUnsupportedEffectsChanged()
        {
            RaisePropertyChanged(this, nameof(ShowAllEffects));
        }

        internal void ShowRevisionModuleChanged()
        {
            RaisePropertyChanged(this, nameof(ShowRevisionsModule));
        }

        internal void ShowPresetsModuleChanged()
        {
            RaisePropertyChanged(this, nameof(ShowPresetsModule));
        }
    }

}
