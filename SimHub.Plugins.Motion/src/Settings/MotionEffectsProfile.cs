/*
 * Holds one motion profile: its effects, shared profile settings, user presets, saved revisions
 * and the manufacturer templates it was derived from. The constructor wires change events from the
 * effects, the settings objects and the revision list. Most edits drop the cached running settings
 * and queue a debounced comparison against the last revision, which sets the undo and save flags.
 * Effects are shown in filtered groups per platform and extra axis, and each group looks up its
 * geometry from the device settings through provider lambdas. The active preset is stored only as
 * a code, resolved against the visible presets on each read, and pushed to every effect together
 * with isolation muting.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Simhub.Plugins.Motion.Settings;
using SimHub.Motion;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionPresets;
using SimHub.Plugins.Motion.Outputs.Booster;
using SimHub.Plugins.ProfilesCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.WPF;

namespace Simhub.Plugins.Motion.Settings
{
    public partial class MotionEffectsProfile : ProfileBase<MotionEffectsProfile,MotionDevice>
    {
        /// <summary>
        /// Assigning a new list raises notifications for IsDerivedProfile, TemplateSourcePreviews
        /// and TemplateSources. Assigning the same instance is ignored, and edits inside the
        /// existing list raise nothing.
        /// </summary>
        public List<MotionProfileTemplateSource> TemplateSources { get => _TemplateSources; set {             if (Object.Equals(_TemplateSources, value))
                return;
            _TemplateSources = value; NotifyPropertyIsDerivedProfile(); NotifyPropertyTemplateSourcePreviews(); NotifyPropertyTemplateSources(); } }
        /// <summary>
        /// Json.NET finds this method by its ShouldSerialize naming convention, so a null or empty
        /// list is left out of the saved profile.
        /// </summary>
        public bool ShouldSerializeTemplateSources() => TemplateSources?.Count > 0;

        /// <summary>
        /// A null list and an empty list both count as not derived, because a null Count compared
        /// with 0 is false.
        /// </summary>
        [JsonIgnore]
        public bool IsDerivedProfile => TemplateSources?.Count > 0;

        /// <summary>
        /// Built on first read by BuildTemplateSourcePreviews and afterwards returned from the
        /// templateSourcePreviews field.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<MotionProfileTemplateSourcePreview> TemplateSourcePreviews => templateSourcePreviews ?? (templateSourcePreviews = BuildTemplateSourcePreviews());

        /// <summary>
        /// Produces one preview per template source, in the same order, even when a source can no
        /// longer be resolved; a null list gives an empty result. A source first looks in the
        /// preset named in the source, with the name compared ignoring case, for a template
        /// matching both its id and this profile's TargetGameFamily.
        /// </summary>
        private IReadOnlyList<MotionProfileTemplateSourcePreview> BuildTemplateSourcePreviews()
        {
            var result = new List<MotionProfileTemplateSourcePreview>();
            if (TemplateSources == null) return result;

            var presets = MotionHardwarePresetsProvider.GetPresets();
            foreach (var source in TemplateSources)
            {
                var preset = presets.FirstOrDefault(candidate
                    => string.Equals(candidate.PresetName, source.SourcePreset, StringComparison.OrdinalIgnoreCase));

                var template = preset?.ProfileTemplates.FirstOrDefault(candidate
                    => candidate.TemplateId == source.TemplateId
                    && candidate.Profile.TargetGameFamily == TargetGameFamily);

                // If the named preset is gone or lacks that template for this game family, any
                // preset offering a template with the same id and family is used instead. When
                // none does, preset is also set to null here, even if the named preset existed.
                if (template == null)
                {
                    preset = presets.FirstOrDefault(candidate
                        => candidate.ProfileTemplates.Any(item
                            => item.TemplateId == source.TemplateId
                            && item.Profile.TargetGameFamily == TargetGameFamily));

                    template = preset?.ProfileTemplates.FirstOrDefault(candidate
                        => candidate.TemplateId == source.TemplateId
                        && candidate.Profile.TargetGameFamily == TargetGameFamily);
                }

                // With no template the name says the profile is unavailable, and since preset is
                // then null the description is the "no longer available" text. The "Recommended
                // for" text appears only when a template was found but its Description is null;
                // for example brand X and preset Y give "Recommended for X - Y".
                result.Add(new MotionProfileTemplateSourcePreview
                {
                    Icon = preset?.Icon,
                    Name = template?.Profile.Name ?? "Manufacturer profile unavailable",
                    Description = template?.Profile.Description
                        ?? (preset != null ? $"Recommended for {preset.Brand} - {preset.Name}" : "The original manufacturer profile is no longer available.")
                });
            }

            return result;
        }

        /// <summary>
        /// Gets the template version of one effect's settings for a reset. Sources are tried in
        /// order, and the first one wins if it resolves, initializes against the current device
        /// Settings and has an effect of exactly the same runtime type; settings then holds that
        /// effect's SettingsBase as a JSON token. Returns false with settings null when effect or
        /// TemplateSources is null or no source qualifies.
        /// </summary>
        internal bool TryGetTemplateEffectSettings(IMotionEffect effect, out JToken settings)
        {
            settings = null;
            if (effect == null || TemplateSources == null) return false;

            foreach (var source in TemplateSources)
            {
                // A source that throws is logged as a warning and skipped, so later sources are
                // still tried.
                try
                {
                    if (!MotionHardwarePresetsProvider.TryGetProfileTemplate(source.TemplateId, TargetGameFamily, source.SourcePreset, out var template))
                        continue;

                    if (!template.TryInitialize(Settings))
                        continue;

                    var templateEffect = template.Profile?.Effects.FirstOrDefault(candidate
                        => candidate.GetType() == effect.GetType());
                    if (templateEffect == null)
                        continue;

                    // The template effect is switched to the preset whose code matches the live
                    // effect's preset, so the captured settings belong to that preset. If the
                    // template has no such preset, FirstOrDefault leaves it null.
                    templateEffect.ActivePreset = template.Profile.VisiblePresets
                        .FirstOrDefault(preset => preset.Code == effect.ActivePreset?.Code);
                    settings = JToken.FromObject(templateEffect.SettingsBase);
                    return true;
                }
                catch (Exception ex)
                {
                    MotionLogging.Current.Warn(
                        $"Motion profile template {source.TemplateId:D} could not provide reset settings and will be ignored: {ex.Message}");
                }
            }

            return false;
        }

        /// <summary>
        /// Passes the device to every effect in the profile; nothing is stored on the profile
        /// itself.
        /// </summary>
        public void UpdateCurrentPlatform(MotionDevice device)
        {
            foreach (var effect in this.Effects)
                effect.UpdateCurrentPlatform(device);
        }

        private List<MotionProfileTemplateSource> _TemplateSources = new List<MotionProfileTemplateSource>();
        private IReadOnlyList<MotionProfileTemplateSourcePreview> templateSourcePreviews;

        public ObservableCollection<ProfilePreset> ProfilePresets { get; } = new ObservableCollection<ProfilePreset>();

        public FineBoosterSettings FineBoosterSettings { get; } = new FineBoosterSettings();

        /// <summary>
        /// Its Code is null, so it is the preset matched when ActivePresetCode is null. It is
        /// listed only while ShowDefaultPreset is true.
        /// </summary>
        private ProfilePreset DefaultPreset = new ProfilePreset()
        {
            Name = "Default",
            Code = null
        };

        public bool ShowDefaultPreset { get => _ShowDefaultPreset; set { if (_ShowDefaultPreset == value) return; _ShowDefaultPreset = value; NotifyPropertyShowDefaultPreset(); } }
        /// <summary>
        /// Yields the default preset first when it is enabled, then the user presets in their
        /// stored order. The sequence is rebuilt on every enumeration.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ProfilePreset> VisiblePresets
        {
            get
            {
                if (ShowDefaultPreset)
                    yield return DefaultPreset;
                foreach (var preset in ProfilePresets)
                    yield return preset;
            }
        }

        [JsonIgnore]
        public bool ShowAllEffects => Settings?.PowerFeatures?.ShowPlatformUnsupportedEffects == true;
        [JsonIgnore]
        public bool ShowRevisionsModule => Settings?.PowerFeatures?.EnableProfileRevisions == true;
        /// <summary>
        /// Stays true while any preset exists, even with the power feature off, so existing presets
        /// can still be reached.
        /// </summary>
        [JsonIgnore]
        public bool ShowPresetsModule => Settings?.PowerFeatures?.EnableProfilePresets == true || ProfilePresets.Count > 0;

        /// <summary>
        /// Private but marked JsonProperty, so the selection is saved with the profile while only
        /// ActivePreset is public. A change pushes the resolved preset to the effects and raises
        /// notifications for both properties.
        /// </summary>
        [JsonProperty]
        private string ActivePresetCode { get => _ActivePresetCode; set { if (string.Equals(_ActivePresetCode, value, StringComparison.Ordinal)) return; _ActivePresetCode = value; OnActivePresetChanged(); NotifyPropertyActivePreset(); NotifyPropertyActivePresetCode(); } }
        /// <summary>
        /// Resolves to the visible preset whose Code equals ActivePresetCode, otherwise to the
        /// first visible preset, otherwise to null when nothing is visible. Example: with
        /// ShowDefaultPreset false, presets A and B, and a stored code that matches neither, the
        /// result is A. The setter stores only the code of the given preset.
        /// </summary>
        [JsonIgnore]
        public ProfilePreset ActivePreset { get => VisiblePresets.FirstOrDefault(i => i.Code == ActivePresetCode) ?? VisiblePresets.FirstOrDefault(); set { if (Object.Equals(ActivePreset, value))
                return;
            ActivePresetCode = value?.Code; OnActivePresetChanged(); NotifyPropertyActivePreset(); } }

        /// <summary>
        /// Pushes the currently resolved preset to every effect, then recomputes isolation muting,
        /// which also reapplies each effect's settings.
        /// </summary>
        public void OnActivePresetChanged()
        {
            var preset = ActivePreset;

            foreach (var item in Effects)            
                item.ActivePreset = preset;

            UpdateIsolatedEffects();
        }

        /// <summary>
        /// Built in the constructor as a wrapper over Revisions, not filled on its own.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<ProfileRevision> ReversedRevisions { get; }

        public ObservableCollection<ProfileRevision> Revisions { get; } = new ObservableCollection<ProfileRevision>();

        /// <summary>
        /// Takes a snapshot by JSON-cloning each effect, the profile settings and the preset list,
        /// so later edits to the live objects do not change the revision. CreatedAt uses local
        /// time.
        /// </summary>
        public ProfileRevision ToProfileRevision()
        {
            return new ProfileRevision()
            {
                Effects = this.Effects.Select(i => i.JsonCloneSimple()).ToList(),
                ProfileSettings = this.ProfileSettings.JsonCloneSimple(),
                Presets = this.ProfilePresets.ToList().JsonCloneSimple(),
                CreatedAt = DateTime.Now,
            };
        }

        public ProfileSettings ProfileSettings { get; } = new ProfileSettings();

        /// <summary>
        /// True once the cached running copy has been dropped, after a relevant settings change or
        /// ApplySettings and before the next GetRunningSettings call.
        /// </summary>
        public bool HasSettingsChanged() => RunningProfileSettings == null;

        /// <summary>
        /// Drops the cached running copy only for a non-null property name that contains neither
        /// "Gain" nor "CrashDetectionSound" and is not GlobalSmoothing. A name containing Gain
        /// keeps the cache, and any other name clears it. A null name also keeps it, because the
        /// null-conditional result compared with false is then false. Every call still queues the
        /// revision check.
        /// </summary>
        private void ApplyProfileSettings(string propName)
        {
            if (propName?.Contains("Gain") == false && propName?.Contains("CrashDetectionSound") == false && propName != nameof(ProfileSettings.GlobalSmoothing))
                RunningProfileSettings = null;

            CheckRevisionsUndo();
        }

        public void ResetStates()
        {
            foreach (var effect in this.Effects)
                effect.ResetStates();
        }

        /// <summary>
        /// Cache of the copy returned by GetRunningSettings; null means it must be rebuilt.
        /// </summary>
        [JsonIgnore]
        private ProfileSettings RunningProfileSettings { get => _RunningProfileSettings; set { if (Object.Equals(_RunningProfileSettings, value))
                return;
            _RunningProfileSettings = value; NotifyPropertyRunningProfileSettings(); } }

        /// <summary>
        /// When nothing is cached, it first raises OnProfileSettingsChanged, then builds a fresh
        /// running copy from ProfileSettings and caches it. So the event fires once per
        /// invalidation, and later calls return the same instance.
        /// </summary>
        public ProfileSettings GetRunningSettings()
        {
            var output = RunningProfileSettings;
            if (output == null)
            {
                OnProfileSettingsChanged?.Invoke(this, EventArgs.Empty);
                output = this.ProfileSettings.GetRunningCopy();
                RunningProfileSettings = output;
            }
            return output;
        }

        public event EventHandler OnProfileSettingsChanged;

        /// <summary>
        /// Raises GeometryUpdated, then recomputes HasChildGains in the same way a gains update
        /// does.
        /// </summary>
        internal void RaiseGeometryUpdated()
        {
            GeometryUpdated?.Invoke(this, EventArgs.Empty);

            ProfileSettings_OnGainsUpdated(this, EventArgs.Empty);

        }

        public event EventHandler GeometryUpdated;

        public ObservableCollection<IMotionEffect> Effects { get; } = new ObservableCollection<IMotionEffect>();

        [JsonIgnore]
        public ObservableCollection<MotionEffectFilteredCollection> GroupsCollectionsAll { get; } = new ObservableCollection<MotionEffectFilteredCollection>();
        [JsonIgnore]
        public ObservableCollection<MotionEffectFilteredCollection> GroupsCollectionsMotion { get; } = new ObservableCollection<MotionEffectFilteredCollection>();

        private DebounceDispatcher debounceDispatcher = new DebounceDispatcher();

        /// <summary>
        /// The subscriptions made here send changes in effects, revisions and the nested settings
        /// objects to the running-copy invalidation and the revision check.
        /// </summary>
        public MotionEffectsProfile() : base()
        {
            this.Effects.CollectionChanged += Effects_CollectionChanged;
            this.Revisions.CollectionChanged += Revisions_CollectionChanged;
            this.ProfileSettings.PropertyChanged += (s, e) => { ApplyProfileSettings(e.PropertyName); };
            this.ProfileSettings.ContinuousAngleSettings.PropertyChanged += (s, e) => { ApplyProfileSettings(e.PropertyName); };
            this.ProfileSettings.CenterOfRotationOffset.PropertyChanged += (s, e) => { ApplyProfileSettings(e.PropertyName); CheckRevisionsUndo(); };

            this.ReversedRevisions = new ReversedObservableCollection<ProfileRevision>(this.Revisions);

            //Refresh visible presets when the preset list changes
            this.ProfilePresets.CollectionChanged += (s, e) => { RaisePropertyChanged(this, nameof(VisiblePresets)); RaisePropertyChanged(this, nameof(ActivePreset)); };

            // Each platform group shows the geometry's preview icon and name only when the
            // target's base geometry is a primary geometry. Otherwise its providers return null.
            PrimaryPlatormEffects = new MotionEffectFilteredCollection(this, MotionTarget.Primary,true, MotionCategory.MotionPrimaryPlatform)
            {
                CollectionTitle = "Main platform",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/3Dof2F2RPreview.png",
                DynamicIconProvider = () =>
                {
                    var geometrySettings = Settings?.GetGeometry(MotionTarget.Primary)?.BaseGeometry;
                    if (geometrySettings?.IsPrimaryGeometry != true)
                        return null;

                    return Settings?.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.BaseGeometry?.PreviewIcon;
                },
                CollectionSubTitleProvider = () =>
                {
                    var geometrySettings = Settings?.GetGeometry(MotionTarget.Primary)?.BaseGeometry;
                    if (geometrySettings?.IsPrimaryGeometry != true)
                        return null;

                    return Settings?.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.PrimaryGeometryName;
                },
                GeometrySettingsProvider = () => GetBaseGeometrySettings(MotionTarget.Primary),
                IconMaxHeight=40
            };

            SecondaryPlatormEffects = new MotionEffectFilteredCollection(this, MotionTarget.Secondary, true, MotionCategory.MotionPrimaryPlatform)
            {
                CollectionTitle = "Secondary platform",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/3Dof2F2RPreview.png",
                DynamicIconProvider = () =>
                {
                    var geometrySettings = Settings?.GetGeometry(MotionTarget.Secondary)?.BaseGeometry;
                    if (geometrySettings?.IsPrimaryGeometry != true)
                        return null;

                    return Settings?.GeometryAggregator?.GetGeometry(MotionTarget.Secondary)?.BaseGeometry?.PreviewIcon;
                },
                CollectionSubTitleProvider = () =>
                {
                    var geometrySettings = Settings?.GetGeometry(MotionTarget.Secondary)?.BaseGeometry;
                    if (geometrySettings?.IsPrimaryGeometry != true)
                        return null;

                    return Settings?.GeometryAggregator?.GetGeometry(MotionTarget.Secondary)?.PrimaryGeometryName;
                },
                GeometrySettingsProvider = () => GetBaseGeometrySettings(MotionTarget.Secondary),
                IconMaxHeight = 40
            };

            // Each extra-axis group finds its geometry on demand through GetAxisGeometrySettings
            // on the primary target, so the lookup uses the device settings as they are when it
            // runs.
            ExtraAxisSurgeEffects = new MotionEffectFilteredCollection(this,true,  MotionCategory.MotionExtraAxisSurge)
            {
                CollectionTitle = "Surge",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSurge.png",
                GeometrySettingsProvider = () => GetAxisGeometrySettings(MotionTarget.Primary, MotionAxis.ExtraSurgeMm),
            };

            ExtraAxisHeaveEffects = new MotionEffectFilteredCollection(this,true,  MotionCategory.MotionExtraAxisHeave)
            {
                CollectionTitle = "Heave",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHeave.png",
                GeometrySettingsProvider = () => GetAxisGeometrySettings(MotionTarget.Primary, MotionAxis.ExtraHeaveMm),
            };

            ExtraAxisPitchEffects = new MotionEffectFilteredCollection(this,true,  MotionCategory.MotionExtraAxisPitch)
            {
                CollectionTitle = "Pitch",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionPitch.png",
                GeometrySettingsProvider = () => GetAxisGeometrySettings(MotionTarget.Primary, MotionAxis.ExtraPitchDegrees),
            };

            ExtraAxisRollEffects = new MotionEffectFilteredCollection(this,true,  MotionCategory.MotionExtraAxisRoll)
            {
                CollectionTitle = "Roll",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionRoll.png",
                GeometrySettingsProvider = () => GetAxisGeometrySettings(MotionTarget.Primary, MotionAxis.ExtraRollDegrees),
            };

            ExtraAxisYawEffects = new MotionEffectFilteredCollection(this, true,  MotionCategory.MotionExtraAxisYaw)
            {
                CollectionTitle = "Yaw",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionYaw.png",
                GeometrySettingsProvider = () => GetAxisGeometrySettings(MotionTarget.Primary, MotionAxis.ExtraYawDegrees),
            };

            ExtraAxisSurgeSecondaryEffects = new MotionEffectFilteredCollection(this, true,  MotionCategory.MotionExtraAxisSurgeSecondary)
            {
                CollectionTitle = "Secondary Surge",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSurge.png",
                GeometrySettingsProvider = () => GetAxisGeometrySettings(MotionTarget.Primary, MotionAxis.ExtraSurgeSecondaryMm),
            };

            ExtraAxisSwayEffects = new MotionEffectFilteredCollection(this,true,  MotionCategory.MotionExtraAxisSway)
            {
                CollectionTitle = "Sway",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSway.png",
                GeometrySettingsProvider = () => GetAxisGeometrySettings(MotionTarget.Primary, MotionAxis.ExtraSwayMm),
            };

            // This group matches a geometry that drives any one of three axes: the angle axis, the
            // front linear axis or the rear linear axis.
            ExtraAxisTractionLossEffects = new MotionEffectFilteredCollection(this,true,  MotionCategory.MotionExtraAxisTractionLoss)
            {
                CollectionTitle = "Traction loss",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionDualTL.png",
                DynamicIconProvider = () => Settings?.TractionLossAxis?.PreviewIcon,
                GeometrySettingsProvider = () => GetAxisGeometrySettings(MotionTarget.Primary, MotionAxis.ExtraTLDegrees, MotionAxis.ExtraTLFrontMm, MotionAxis.ExtraTLRearMm),
            };

            BeltTensionerEffects = new MotionEffectFilteredCollection(this, true, MotionCategory.BeltTensioner)
            {
                CollectionTitle = "Belt tensioner",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/SeatBelt.png",
                GeometrySettingsProvider = () => GetAxisGeometrySettings(MotionTarget.Primary, MotionAxis.ExtraBeltTensionerLeftPercent, MotionAxis.ExtraBeltTensionerRightPercent, MotionAxis.ExtraBeltTensionerCenterPercent),
            };

            // Haptics is the only group built here without a geometry provider.
            HapticsEffects = new MotionEffectFilteredCollection(this, true, MotionCategory.Haptic)
            {
                CollectionTitle = "Haptics",
                DefaultIcon = "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png",
            };


            // Lists every group, including belt tensioner and haptics, with secondary surge placed
            // right after surge.
            GroupsCollectionsAll = new ObservableCollection<MotionEffectFilteredCollection>()
            {
                PrimaryPlatormEffects,
                SecondaryPlatormEffects,
                ExtraAxisSurgeEffects,
                ExtraAxisSurgeSecondaryEffects,
                ExtraAxisHeaveEffects,
                ExtraAxisPitchEffects,
                ExtraAxisRollEffects,
                ExtraAxisYawEffects,
                ExtraAxisSwayEffects,
                ExtraAxisTractionLossEffects,                
                BeltTensionerEffects,
                HapticsEffects
            };


            // The same order without belt tensioner and haptics; HasChildGains looks only at these
            // groups.
            GroupsCollectionsMotion = new ObservableCollection<MotionEffectFilteredCollection>()
            {
                PrimaryPlatormEffects,
                SecondaryPlatormEffects,
                ExtraAxisSurgeEffects,
                ExtraAxisSurgeSecondaryEffects,
                ExtraAxisHeaveEffects,
                ExtraAxisPitchEffects,
                ExtraAxisRollEffects,
                ExtraAxisYawEffects,
                ExtraAxisSwayEffects,
                ExtraAxisTractionLossEffects
            };

            // Gains updates from the settings recompute HasChildGains. RaiseGeometryUpdated also
            // calls this handler directly.
            ProfileSettings.OnGainsValuesUpdated += ProfileSettings_OnGainsUpdated;
        }

        /// <summary>
        /// Returns null when there is no device or no geometry for the target.
        /// </summary>
        private SimHub.Plugins.Motion.Geometry.IMotionGeometryItem GetBaseGeometrySettings(MotionTarget target)
        {
            var device = Settings;
            var composite = device?.GetGeometry(target);
            return composite?.BaseGeometry;
        }

        /// <summary>
        /// Returns the first extra-axis geometry, in ExtraAxis order, whose input axes share at
        /// least one axis with the requested set. Returns null when the device, the geometry or the
        /// axis list is missing, or when nothing matches. Example: for the belt tensioner, a
        /// geometry that drives only the center percent axis matches.
        /// </summary>
        private SimHub.Plugins.Motion.Geometry.IMotionGeometryItem GetAxisGeometrySettings(MotionTarget target, params MotionAxis[] axes)
        {
            var axisSet = new HashSet<MotionAxis>(axes);
            var device = Settings;
            var composite = device?.GetGeometry(target);
            var candidates = composite?.ExtraAxis;
            if (candidates == null)
                return null;

            foreach (var candidate in candidates)
            {
                var candidateAxes = candidate.GetInputMotionAxis(false, false);
                if (candidateAxes.Any(axisSet.Contains))
                    return candidate;
            }

            return null;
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
        public MotionEffectFilteredCollection ExtraAxisPitchEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection ExtraAxisRollEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection ExtraAxisYawEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection ExtraAxisSurgeSecondaryEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection ExtraAxisSwayEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection ExtraAxisTractionLossEffects { get; }

        [JsonIgnore]
        public MotionEffectFilteredCollection HapticsEffects { get; }

        /// <summary>
        /// Set only by ProfileSettings_OnGainsUpdated.
        /// </summary>
        [JsonIgnore]
        public bool HasChildGains { get => _HasChildGains; private set { if (_HasChildGains == value) return; _HasChildGains = value; NotifyPropertyHasChildGains(); } }

        private void SettingsBase_IsIsolatedChanged(object sender, EventArgs e)
        {
            UpdateIsolatedEffects();
        }

        /// <summary>
        /// True when some motion group has a gain whose value is not 100 and currently shows at
        /// least one effect. A heave group at 80 with two effects sets it; the same group with no
        /// effects does not.
        /// </summary>
        private void ProfileSettings_OnGainsUpdated(object sender, EventArgs e)
        {
            HasChildGains = GroupsCollectionsMotion.Any(i => i.Gain != null && i.Gain.Gain != 100 && i.View.Count > 0);
        }

        private void Revisions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckRevisionsUndo();
        }

        /// <summary>
        /// Runs over the whole collection on every change, not only the added items. Removing each
        /// handler before adding it keeps effects that were already present from being subscribed
        /// twice. Each effect gets this profile as parent and the current active preset, then the
        /// linker runs over the full collection.
        /// </summary>
        private void Effects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in Effects.Where(i => i != null))
            {
                item.IsIsolatedChanged -= SettingsBase_IsIsolatedChanged;
                item.IsIsolatedChanged += SettingsBase_IsIsolatedChanged;

                item.SettingsChanged -= Effect_SettingsChanged;
                item.SettingsChanged += Effect_SettingsChanged;

                item.ParentProfile = this;
                item.ActivePreset = ActivePreset;
            }

            ChildEffectLinker.LinkAll(this.Effects);

            CheckRevisionsUndo();
        }

        private void Effect_SettingsChanged(object sender, EventArgs e)
        {
            CheckRevisionsUndo();
        }

        /// <summary>
        /// Does nothing while the profile is being deserialized or has no device Settings.
        /// Otherwise the comparison is handed to the debounce dispatcher with a 500 ms interval at
        /// ApplicationIdle priority instead of running at once.
        /// </summary>
        internal void CheckRevisionsUndo()
        {
            if (IsDeserializing)
                return; 
            
            if (Settings == null) return;
            debounceDispatcher.Debounce(500, (o) => { CheckRevisionsUndoInternal(); }, null, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// With revisions present, compares a fresh snapshot with the last revision and sets both
        /// the undo and save flags to whether any compared item changed. With no revisions, undo is
        /// off and saving is allowed, so a first revision can be stored.
        /// </summary>
        private void CheckRevisionsUndoInternal()
        {
            if (Revisions.Any())
            {
                var lastRevision = Revisions.Last();
                var result = ToProfileRevision().Compare(Settings, lastRevision);
                CanUndoToLastRevision = result.Any(i => i.Changed);
                CanSaveRevision = CanUndoToLastRevision;
            }
            else
            {
                CanUndoToLastRevision = false;
                CanSaveRevision = true;
            }
        }

        [JsonIgnore]
        public bool CanUndoToLastRevision { get => _CanUndoToLastRevision; set { if (_CanUndoToLastRevision == value) return; _CanUndoToLastRevision = value; NotifyPropertyCanUndoToLastRevision(); } }

        [JsonIgnore]
        public bool CanSaveRevision { get => _CanSaveRevision; set { if (_CanSaveRevision == value) return; _CanSaveRevision = value; NotifyPropertyCanSaveRevision(); } }

        /// <summary>
        /// If any effect is isolated, every non-isolated effect is muted and the isolated ones are
        /// not; with none isolated, nothing is muted. Example: A isolated, B and C not, mutes B and
        /// C. Every effect then reapplies its settings so the mute state takes effect.
        /// </summary>
        private void UpdateIsolatedEffects()
        {
            var hasIsolatedEffect = Effects.Any(i => i.SettingsBase.IsIsolated);

            foreach (var item in Effects)
            {
                item.SettingsBase.IsMutedByIsolatedEffect = !item.SettingsBase.IsIsolated && hasIsolatedEffect;
                item.ApplySettings();
            }

            HasFocusedEffects = hasIsolatedEffect;
        }

        public bool HasFocusedEffects { get => _HasFocusedEffects; private set { if (_HasFocusedEffects == value) return; _HasFocusedEffects = value; NotifyPropertyHasFocusedEffects(); } }

        /// <summary>
        /// Clears the isolated flag on every effect; this method does not recompute muting itself.
        /// </summary>
        public void UnfocusAllEffects()
        {
            foreach (var effect in Effects)
                effect.SettingsBase.IsIsolated = false;
        }

        public override Control ProfileContentControl
        {
            get { return null; }
        }

        [JsonIgnore]
        public FeedbackCapabilities FeedbackCapabilities { get => _FeedbackCapabilities; internal set { if (Object.Equals(_FeedbackCapabilities, value))
                return;
            _FeedbackCapabilities = value; NotifyPropertyFeedbackCapabilities(); } }

        public override void CopyProfilePropertiesFrom(MotionEffectsProfile p)
        {
        }

        /// <summary>
        /// Copies a revision back into the existing objects by JSON population, so the effect and
        /// settings instances and their event subscriptions stay in place. With no filter, the
        /// profile settings and all effects are restored. With a type filter, only the effect of
        /// exactly that type is restored and the profile settings are left as they are. Effects
        /// missing from the revision keep their current settings.
        /// </summary>
        internal void LoadRevision(ProfileRevision revision, Type effectFilter = null)
        {
            // Saved here and restored after loading, so loading a revision does not change whether
            // the revisions module is shown.
            var previousRevisionState = ProfileSettings.ShowRevisionsModule;
            if (effectFilter == null)
                JsonConvert.PopulateObject(revision.ProfileSettings.ToJson(), this.ProfileSettings);

            foreach (var effect in this.Effects)
            {
                if (effectFilter == null || effect.GetType() == effectFilter)
                {
                    var revisionEffect = revision.Effects.FirstOrDefault(i => i.GetType() == effect.GetType());
                    if (revisionEffect != null)
                        JsonConvert.PopulateObject(revisionEffect.SettingsBase.ToJson(), effect.SettingsBase);
                }
            }

            ProfileSettings.ShowRevisionsModule = previousRevisionState;
        }

        private bool _ShowDefaultPreset;

        private bool _HasChildGains;
        private bool _CanUndoToLastRevision;
        private bool _CanSaveRevision;
        private bool _HasFocusedEffects;
        private string _ActivePresetCode;
        private FeedbackCapabilities _FeedbackCapabilities;
        private ProfileSettings _RunningProfileSettings;

        /// <summary>
        /// Records whether the preset being deleted is active before anything changes, and moves
        /// the selection to another visible preset before the preset is removed.
        /// </summary>
        internal void DeletePreset(ProfilePreset preset)
        {
            var isCurrentPresetRemoved = ActivePreset == preset;
            if (ActivePreset == preset)
            {
                ActivePreset = VisiblePresets?
                                    .FirstOrDefault(i => i != preset);
            }
            OnActivePresetChanged();

            ProfilePresets.Remove(preset);

            // After removal, the selection is set to null so the getter's fallback picks the
            // preset, and the effects are updated again.
            if (isCurrentPresetRemoved)
            {
                ActivePreset = null;
                OnActivePresetChanged();
            }
            // Each effect then discards the settings it stored under the deleted preset's code.
            foreach (var effect in Effects)
            { 
                effect.ClearPresetSettings(preset.Code);
            }
        }

        /// <summary>
        /// Adds a preset with only its Name set. The collection change raises VisiblePresets and
        /// ActivePreset notifications, and the next call pushes the active preset to the effects
        /// again.
        /// </summary>
        internal void AddPreset(string value)
        {
            ProfilePresets.Add(new ProfilePreset() { Name = value });
            OnActivePresetChanged();
        }

        /// <summary>
        /// Drops the cached running copy, so the next GetRunningSettings call rebuilds it and
        /// raises OnProfileSettingsChanged.
        /// </summary>
        internal void ApplySettings()
        {
            RunningProfileSettings = null;
        }

        internal void SetProfileDefaults(GameFamily gameFamily)
        {
            this.ProfileSettings.SetProfileDefaults(gameFamily);
        }

        /// <summary>
        /// Null entries are removed from Effects before the base class post-processing runs.
        /// </summary>
        public override void OnDeserialized()
        {
            Effects.RemoveAll(i => i == null);
            base.OnDeserialized();
        }

        /// <summary>
        /// This method and the two after it raise change notifications for the computed Show
        /// properties, which read the device's power features and are not otherwise notified by
        /// this class.
        /// </summary>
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
