using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Simhub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Filters;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.SettingsBuilderModule;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Base
{
    /// <summary>
    /// Opt-in serialization means that, in this class, only SyncWithParentEffect, PresetSettings,
    /// DefaultSettings (written as "Settings") and TypeName reach the JSON; the active preset,
    /// parent links, availability and UI flags exist only at runtime.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class MotionEffectBase<TSettings> : INotifyPropertyChanged, IMotionEffect<TSettings>, IMotionEffect, IAbstractSerialize where TSettings : MotionEffectSettingsBase, new()
    {
        #region Synchronization

        /// <summary>
        /// Settings resolves to DefaultSettings here because no preset is active yet, so the
        /// binding to this effect lands on the default settings object. CanSmooth is fixed once
        /// from the settings type, and the child collection is watched so the link-state properties
        /// follow children being added or removed.
        /// </summary>
        protected MotionEffectBase()
        {
            Settings.Effect = this;
            CanSmooth = typeof(ISmoothingEffectSettings).IsAssignableFrom(typeof(TSettings));
            ChildEffects.CollectionChanged += ChildEffects_CollectionChanged;
        }

        /// <summary>
        /// Runs on every add or remove. Each child is unsubscribed before it is subscribed again,
        /// so a child that was already wired keeps exactly one handler instead of gaining another
        /// on each collection change.
        /// </summary>
        private void ChildEffects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateLinkedEffectsState();
            foreach (var child in ChildEffects)
            {
                child.IsLinkedToParentEffectChanged -= Child_IsLinkedToParentEffectChanged;
                child.IsLinkedToParentEffectChanged += Child_IsLinkedToParentEffectChanged;
            }
            UpdateLinkedEffectsState();
        }

        /// <summary>
        /// A child's link can change without the collection changing (its sync switch or its
        /// platform availability), and HasLinkedEffects depends on it.
        /// </summary>
        private void Child_IsLinkedToParentEffectChanged(object sender, EventArgs e)
        {
            UpdateLinkedEffectsState();
        }

        /// <summary>
        /// All four properties are computed on read, so raising these notifications is the only way
        /// bindings learn that the result may have changed.
        /// </summary>
        private void UpdateLinkedEffectsState()
        {
            RaisePropertyChanged(this, nameof(HasLinkedEffects));
            RaisePropertyChanged(this, nameof(IsLinkedToParentEffect));
            RaisePropertyChanged(this, nameof(IsLinkedToDifferedFamilyParentEffect));
            RaisePropertyChanged(this, nameof(IsLinkedToSameFamilyParentEffect));
        }

        /// <summary>
        /// Persisted switch that asks for linking to the parent. The setter first raises
        /// IsLinkedToParentEffectChanged so the parent recomputes HasLinkedEffects, then the link
        /// properties, then OnSyncChanged, which copies the parent's settings if the link now
        /// holds. Turning it off copies nothing back; the effect keeps whatever it last received.
        /// </summary>
        [JsonProperty]
        public bool SyncWithParentEffect
        {
            get { return _SyncWithParentEffect; }
            set
            {
                if (_SyncWithParentEffect == value) return;
                _SyncWithParentEffect = value;
                OnIsLinkedToParentEffectChanged();
                NotifyPropertyChanged(nameof(IsLinkedToParentEffect));
                NotifyPropertyChanged(nameof(IsLinkedToSameFamilyParentEffect));
                NotifyPropertyChanged(nameof(IsLinkedToDifferedFamilyParentEffect));
                OnSyncChanged();
                NotifyPropertyChanged(nameof(SyncWithParentEffect));
            }
        }

        /// <summary>
        /// Read by SwitchIcon, SaveAsDefaults when no family is given, ResetSettings, UpdateUIData
        /// and PrepareChildOutputs; PrepareChildOutputs picks the destination collections for child
        /// outputs from it.
        /// </summary>
        public MotionEffectsProfile ParentProfile
        {
            get { return _ParentProfile; }
            set
            {
                if (Equals(_ParentProfile, value)) return;
                _ParentProfile = value;
                NotifyPropertyChanged(nameof(ParentProfile));
            }
        }

        /// <summary>
        /// Only SetParentEffect changes this. A new parent changes CanBeLinkedToParentEffect,
        /// because that depends on the parent's own platform availability, so every derived link
        /// property is re-announced.
        /// </summary>
        public IMotionEffect ParentEffect
        {
            get { return _ParentEffect; }
            private set
            {
                if (Equals(_ParentEffect, value)) return;
                _ParentEffect = value;
                NotifyPropertyChanged(nameof(CanBeLinkedToParentEffect));
                OnIsLinkedToParentEffectChanged();
                NotifyPropertyChanged(nameof(IsLinkedToParentEffect));
                NotifyPropertyChanged(nameof(IsLinkedToSameFamilyParentEffect));
                NotifyPropertyChanged(nameof(IsLinkedToDifferedFamilyParentEffect));
                NotifyPropertyChanged(nameof(ParentEffect));
            }
        }

        /// <summary>
        /// Null by default; subclasses override it to return a range description, and it is
        /// re-announced whenever settings or presets change.
        /// </summary>
        public virtual string RangeLabel
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// True when TSettings implements ISmoothingEffectSettings; GetComponents runs the
        /// smoothing filter only then, and ShowFilterSection uses it.
        /// </summary>
        public bool CanSmooth { get; }

        /// <summary>
        /// Reports the soft-limit state only. With SoftBounds on and SoftBoundRange 85.4 the result
        /// is "S.Limit. : 85%"; when settings lack the interface or soft bounds are off, the result
        /// is an empty string rather than null.
        /// </summary>
        public virtual string SmoothingLabel
        {
            get
            {
                var activeModes = new List<string>();

                var softBoundsSettings = Settings as ISoftLimitSettings;
                if (softBoundsSettings != null && softBoundsSettings.SoftBounds)
                    activeModes.Add("S.Limit. : " + softBoundsSettings.SoftBoundRange.ToString("0") + "%");

                return string.Join(", ", activeModes);
            }
        }

        /// <summary>
        /// With the acceleration filter active, an easy scale of 40 and a time-increment easy scale
        /// of 10 yield "N.F. : 40 / 10"; otherwise an empty string.
        /// </summary>
        public virtual string NoiseFilterLabel
        {
            get
            {
                var noiseFilterSettings = Settings as IAccelerationEffectSettings;
                var activeModes = new List<string>();
                if (noiseFilterSettings != null && noiseFilterSettings.AccelerationFilter.IsFilterActive)
                    activeModes.Add("N.F. : " + noiseFilterSettings.AccelerationFilter.AccelerationEasyScale.ToString("0") + " / " + noiseFilterSettings.AccelerationFilter.AccelerationTimeIncrementEasyScale.ToString("0"));

                return string.Join(", ", activeModes);

            }
        }

        /// <summary>
        /// Evaluated from the settings type on each read rather than cached like CanSmooth; not
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public bool CanWashout => typeof(IWashoutEffectSettings).IsAssignableFrom(typeof(TSettings));

        /// <summary>
        /// With letter "A", BaseWashout 20 and adaptive washout at a MaxWashout of 60 this yields
        /// "A 20% -&gt; 60%", or "A 20%" without adaptive washout. It returns null when the
        /// settings lack washout, EnableWashout is not true, or BaseWashout is 0 or below.
        /// </summary>
        public virtual string WashoutLabel
        {
            get
            {
                var washoutSettings = Settings as IWashoutEffectSettings;
                if (washoutSettings != null && CanWashout)
                {
                    if (washoutSettings.WashoutSettings.EnableWashout == true && washoutSettings.WashoutSettings.CurrentWashout.BaseWashout > 0)
                        return washoutSettings.WashoutSettings.CurrentWashout.Letter + " " + washoutSettings.WashoutSettings.CurrentWashout.BaseWashout.ToString("0") + "%" + (washoutSettings.WashoutSettings.EnableAdapativeWashout ? " -> " + washoutSettings.WashoutSettings.CurrentWashout.MaxWashout.ToString("0") + "%" : "");
                }

                return null;
            }
        }

        public bool ShowFilterSection => CanSmooth || CanWashout;

        /// <summary>
        /// Subclass test of whether the effect can run on a given geometry; UpdateCurrentPlatform
        /// calls it only when a geometry exists for the effect's MotionTarget and no child outputs
        /// are defined.
        /// </summary>
        protected abstract bool AvailableOnCurrentPlatform(IMotionGeometry geometry);
        private bool _SyncWithParentEffect;
        private MotionEffectsProfile _ParentProfile;
        private IMotionEffect _ParentEffect;

        /// <summary>
        /// False when there is no parent; otherwise both the parent and this effect must be
        /// available on the current platform.
        /// </summary>
        public bool CanBeLinkedToParentEffect => (ParentEffect?.IsAvailableOnCurrentPlatform ?? false) && IsAvailableOnCurrentPlatform;

        /// <summary>
        /// The switch alone is not enough, so a synced effect stops being linked while either side
        /// is unavailable, without SyncWithParentEffect changing.
        /// </summary>
        public bool IsLinkedToParentEffect => CanBeLinkedToParentEffect && SyncWithParentEffect;

        /// <summary>
        /// Same family means the parent has the same MotionTarget and MotionCategory; the next
        /// property covers any difference in either, so the two are exclusive and together match
        /// IsLinkedToParentEffect.
        /// </summary>
        public bool IsLinkedToSameFamilyParentEffect => IsLinkedToParentEffect && ParentEffect != null && ParentEffect.MotionTarget == this.MotionTarget && ParentEffect.MotionCategory == this.MotionCategory;

        public bool IsLinkedToDifferedFamilyParentEffect => IsLinkedToParentEffect && ParentEffect != null && (ParentEffect.MotionTarget != this.MotionTarget || ParentEffect.MotionCategory != this.MotionCategory);

        /// <summary>
        /// Raised from the SyncWithParentEffect, ParentEffect and IsAvailableOnCurrentPlatform
        /// setters; a parent that holds this effect in ChildEffects listens to it.
        /// </summary>
        public void OnIsLinkedToParentEffectChanged() => IsLinkedToParentEffectChanged?.Invoke(this, EventArgs.Empty);
        public event EventHandler IsLinkedToParentEffectChanged;

        /// <summary>
        /// Filled only by children through AddChildEffect and RemoveChildEffect from their
        /// SetParentEffect calls; not serialized, so these links exist only at runtime.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<IMotionEffect> ChildEffects { get; } = new ObservableCollection<IMotionEffect>();
        public bool IsSecondaryPlatformEffect => MotionTarget == MotionTarget.Secondary;


        /// <summary>
        /// Passing null detaches from the old parent and clears ParentEffect. Unsubscribing happens
        /// before the new subscription, so an effect never listens to two parents.
        /// </summary>
        public void SetParentEffect(IMotionEffect parent)
        {
            // Reference comparison; re-setting the same parent neither unsubscribes nor
            // resubscribes.
            if (parent == ParentEffect)
                return;

            // Detaching the old parent also removes this effect from its ChildEffects, which makes
            // the old parent re-announce its link state.
            if (ParentEffect != null)
            {
                ParentEffect.SettingsChanged -= ParentEffect_SettingsChanged;
                ParentEffect.IsAvailableOnCurrentPlatformChanged -= ParentEffect_IsAvailableOnCurrentPlatformChanged;
                ParentEffect.RemoveChildEffect(this);
            }

            // Assigning through the property raises the link notifications before the new
            // subscriptions exist. No sync happens here; the first copy waits for the parent's
            // next SettingsChanged or a change of SyncWithParentEffect.
            ParentEffect = parent;
            if (parent != null)
            {
                // AddChildEffect ignores duplicates, so the parent lists this effect once.
                ParentEffect.SettingsChanged += ParentEffect_SettingsChanged;
                ParentEffect.IsAvailableOnCurrentPlatformChanged += ParentEffect_IsAvailableOnCurrentPlatformChanged;
                parent?.AddChildEffect(this);
            }
        }

        /// <summary>
        /// SettingsChanged is raised even when TrySyncWithParent returned early, so any children of
        /// this effect run their own sync, which lets a change cascade down the tree.
        /// </summary>
        private void OnSyncChanged()
        {
            TrySyncWithParent();
            SettingsChanged?.Invoke(this, EventArgs.Empty);

        }

        /// <summary>
        /// Does nothing unless linked. The preset is copied first because the Settings property
        /// resolves to the preset's object or to DefaultSettings depending on ActivePreset and the
        /// override flag, so the later copies must land in the object the parent's choice selects.
        /// ActivePreset is assigned only when it differs, since its setter always notifies and
        /// reapplies settings.
        /// </summary>
        protected virtual void TrySyncWithParent()
        {
            if (IsLinkedToParentEffect == false)
                return;

            if (ActivePreset != ParentEffect.ActivePreset)
                ActivePreset = ParentEffect.ActivePreset;

            OverridePresetSettings = ParentEffect.OverridePresetSettings;

            // Each filter group is copied only when both this effect's and the parent's settings
            // implement the same interface; groups the two do not share keep their local values.
            if (this.Settings is ISmoothingEffectSettings localSmoothing && ParentEffect.SettingsBase is ISmoothingEffectSettings parentSmoothing)
            {
                localSmoothing.Smoothing = parentSmoothing.Smoothing;
            }
            if (this.Settings is ISoftLimitSettings localSoftLimit && ParentEffect.SettingsBase is ISoftLimitSettings parentSoftLimit)
            {
                localSoftLimit.CopySoftLimitSettings(parentSoftLimit);
            }
            if (this.Settings is IWashoutEffectSettings localWashout && ParentEffect.SettingsBase is IWashoutEffectSettings parentWashout)
            {
                // Washout settings go through a JSON round trip and are populated into the
                // existing local object, so the local instance is kept and only the values present
                // in the parent's JSON change.
                JsonConvert.PopulateObject(parentWashout.WashoutSettings.ToJson(), localWashout.WashoutSettings);
            }
            if (this.Settings is IDynamicRangeCompressionSettings localCompression && ParentEffect.SettingsBase is IDynamicRangeCompressionSettings parentCompression)
            {
                localCompression.CopySoftLimitSettings(parentCompression);
            }
            if (this.Settings is IAccelerationEffectSettings localAcceleration && ParentEffect.SettingsBase is IAccelerationEffectSettings parentAcceleration)
            {
                localAcceleration.CopyAccelerationEffectSettings(parentAcceleration);
            }
            if (this.Settings is ICorrectionCurve localCurve && ParentEffect.SettingsBase is ICorrectionCurve parentCurve)
            {
                localCurve.CopyFrom(parentCurve);
            }

            // Subclass hook for effect-specific fields; the base throws, so any effect that can
            // become linked must override it.
            SyncWithParent(ParentEffect);

            UpdateLinkedEffectsState();
        }

        /// <summary>
        /// Throws NotImplementedException; the base has no effect-specific fields to copy.
        /// </summary>
        protected virtual void SyncWithParent(IMotionEffect parentEffect) => throw new NotImplementedException("Synchronization must be enabled");

        /// <summary>
        /// The parent's availability feeds CanBeLinkedToParentEffect; ApplySettings then drops the
        /// running copy and raises SettingsChanged so the change reaches processing.
        /// </summary>
        private void ParentEffect_IsAvailableOnCurrentPlatformChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(this, nameof(CanBeLinkedToParentEffect));
            ApplySettings();
        }

        /// <summary>
        /// Every settings change of the parent re-syncs this effect; the call does nothing while
        /// not linked.
        /// </summary>
        private void ParentEffect_SettingsChanged(object sender, EventArgs e)
        {
            TrySyncWithParent();
        }

        /// <summary>
        /// The Contains check keeps each child listed once, so repeated attaches never duplicate
        /// entries or collection notifications.
        /// </summary>
        public void AddChildEffect(IMotionEffect child)
        {
            if (ChildEffects.Contains(child) == false)
                ChildEffects.Add(child);
        }

        /// <summary>
        /// Removing an effect that is not listed leaves the collection unchanged.
        /// </summary>
        public void RemoveChildEffect(IMotionEffect child)
        {
            ChildEffects.Remove(child);
        }

        #endregion

        #region Isolation


        public event  EventHandler IsIsolatedChanged;

        /// <summary>
        /// Runtime-only flag; this class never reads it, it only raises IsIsolatedChanged and then
        /// PropertyChanged.
        /// </summary>
        [JsonIgnore]
        public bool IsIsolated
        {
            get { return _IsIsolated; }
            set
            {
                if (_IsIsolated == value) return;
                _IsIsolated = value;
                OnIsIsolatedChanged();
                NotifyPropertyChanged(nameof(IsIsolated));
            }
        }

        /// <summary>
        /// Runtime-only flag that this class does not read; frame muting in GetMotionState uses the
        /// IsMutedByIsolatedEffect of the running settings instead.
        /// </summary>
        [JsonIgnore]
        public bool IsMutedByIsolatedEffect
        {
            get { return _IsMutedByIsolatedEffect; }
            set
            {
                if (_IsMutedByIsolatedEffect == value) return;
                _IsMutedByIsolatedEffect = value;
                NotifyPropertyChanged(nameof(IsMutedByIsolatedEffect));
            }
        }

        /// <summary>
        /// Empty hook that subclasses may override.
        /// </summary>
        public virtual void UpdateSuspended()
        {

        }

        private void OnIsIsolatedChanged() => IsIsolatedChanged?.Invoke(this, EventArgs.Empty);

        #endregion

        #region Init

        /// <summary>
        /// InitSettings must run before PrepareChildOutputs because child outputs take their
        /// settings from the store inside Settings; Upgrade comes last. Preset settings objects
        /// receive InitSettings and Upgrade later, the first time the Settings getter returns them.
        /// </summary>
        public void Init()
        {
            InitSettings(Settings);
            PrepareChildOutputs();
            Upgrade(Settings);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// True only between the two deserialization callbacks; ApplySettings returns early while
        /// it is set, so setters that run during population do not rebuild child outputs or raise
        /// SettingsChanged.
        /// </summary>
        protected bool IsDeserializing
        {
            get { return _IsDeserializing; }
            private set
            {
                if (_IsDeserializing == value) return;
                _IsDeserializing = value;
                NotifyPropertyChanged(nameof(IsDeserializing));
            }
        }

        /// <summary>
        /// Json.NET invokes this before it populates any member, so the flag is up before
        /// serialized setters run.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
            Deserializing();
        }

        protected virtual void Deserializing()
        {
        }


        /// <summary>
        /// After population the flag drops, the subclass hook runs, and Settings raises its change
        /// event so listeners pick up the loaded values.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            Deserialized();
            Settings.RaiseSettingsChanged();
        }

        protected virtual void Deserialized()
        {
        }

        /// <summary>
        /// Called by the serializer before writing; forwards to the Serializing hook.
        /// </summary>
        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            Serializing();
        }

        protected virtual void Serializing()
        {
        }


        
        #endregion

        /// <summary>
        /// Backing field of Owner.
        /// </summary>
        private MotionEffectFilteredCollection _Owner;

        #region UI

        /// <summary>
        /// UI expansion state; not serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (_IsExpanded == value) return;
                _IsExpanded = value;
                NotifyPropertyChanged(nameof(IsExpanded));
            }
        }

        [JsonIgnore]
        public bool ChildExpanded
        {
            get
            {
                return _ChildExpanded;
            }
            set
            {
                if (_ChildExpanded == value) return;
                _ChildExpanded = value;
                NotifyPropertyChanged(nameof(ChildExpanded));
            }
        }

        /// <summary>
        /// Picks the flight variant when the parent profile targets the flight family:
        /// SwitchIcon("car.png", "plane.png") in a flight profile gives RessourcesBasePath +
        /// "plane.png". ParentProfile must be set.
        /// </summary>
        protected string SwitchIcon(string normal, string flight)
            => RessourcesBasePath + (ParentProfile.TargetGameFamily == GameFamily.Flight ? flight : normal);

        /// <summary>
        /// Pack URI of the part's pictures; the icon paths are relative to it.
        /// </summary>
        protected const string RessourcesBasePath = "/SimHub.Plugins.Motion;component/Ressources/";

        #endregion

        #region Defaults

        /// <summary>
        /// Writes the current Settings, which is the active preset's object when overriding, as
        /// JSON named after the runtime type. An explicit family writes to
        /// Motion/EffectsDefaults/&lt;family&gt;; null takes the current game family from the
        /// profile settings and writes to Motion/EffectsDefaultsOverrides instead. The paths are
        /// relative, so they resolve against the process working directory.
        /// </summary>
        public void SaveAsDefaults(GameFamily? gameFamily)
        {
            var target = gameFamily ?? ParentProfile.Settings.GetCurrentGameTargetFamily();
            var jsonSettings = new JsonSerializerSettings()
            {
                ContractResolver = new Simhub.Plugins.Motion.Settings.IgnoreObsoleteContractResolver()
            };
            if (gameFamily.HasValue)
                Settings.ToJsonFile(Path.Combine("Motion", "EffectsDefaults", target.ToString(), this.GetType().Name + ".json"),
                    jsonSettings);
            else
                Settings.ToJsonFile(Path.Combine("Motion", "EffectsDefaultsOverrides", target.ToString(), this.GetType().Name + ".json"),
                    jsonSettings);
        }

        /// <summary>
        /// The subclass hook runs first, then both directories are created (a no-op when they
        /// exist). The override file wins; the defaults file is read only when no override exists,
        /// and with neither file Settings keeps what the hook left. Files are named after
        /// LoadDefaultsFromType when given, which can differ from the name SaveAsDefaults writes.
        /// </summary>
        public void LoadDefaultSettings(GameFamily targetGameFamily)
        {
            LoadDefaultSettingsInternal(targetGameFamily);

            Directory.CreateDirectory(Path.Combine("Motion", "EffectsDefaultsOverrides", targetGameFamily.ToString()));
            Directory.CreateDirectory(Path.Combine("Motion", "EffectsDefaults", targetGameFamily.ToString()));

            var type = LoadDefaultsFromType() ?? this.GetType();
            var defaultSetting = Path.Combine("Motion", "EffectsDefaults", targetGameFamily.ToString(), type.Name + ".json");
            var fileSetting = Path.Combine("Motion", "EffectsDefaultsOverrides", targetGameFamily.ToString(), type.Name + ".json");

            if (LoadDefaultSettings(fileSetting) == false)
                LoadDefaultSettings(defaultSetting);
        }

        /// <summary>
        /// Null by default; nothing in this class reads it.
        /// </summary>
        public virtual Type GetSyncParentEffectType()
        {
            return null;
        }

        /// <summary>
        /// Lets a subclass read another type's default files: returning typeof(X) makes
        /// LoadDefaultSettings look for X.json.
        /// </summary>
        public virtual Type LoadDefaultsFromType()
        {
            return null;
        }

        /// <summary>
        /// Populate merges, so properties missing from the file keep their current values;
        /// malformed JSON makes JObject.Parse throw. Afterwards every filter that is not active has
        /// FilterAdded reset to false. Returns whether the file existed.
        /// </summary>
        private bool LoadDefaultSettings(string file)
        {
            if (File.Exists(file))
            {
                JObject.Parse(File.ReadAllText(file)).Populate(Settings);
                foreach (var filter in Settings.AvailableFilters)
                    if (!filter.Filter.IsFilterActive)
                        filter.Filter.FilterAdded = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Empty hook run before the default files are read.
        /// </summary>
        protected virtual void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            
        }

        #endregion

        #region Simulation

        /// <summary>
        /// Runtime-only flag that this class does not read.
        /// </summary>
        [JsonIgnore]
        public bool IsSimulation
        {
            get { return _IsSimulation; }
            set
            {
                if (_IsSimulation == value) return;
                _IsSimulation = value;
                NotifyPropertyChanged(nameof(IsSimulation));
            }
        }

        private bool _IsSimulation;
        
        #endregion

        #region Profile proxy

        /// <summary>
        /// Per-preset settings keyed by preset code. Serialized despite being internal because of
        /// the attribute, and only when non-empty through ShouldSerializePresetSettings.
        /// </summary>
        [JsonProperty]
        internal Dictionary<string, SettingsPreset<TSettings>> PresetSettings { get; } = new Dictionary<string, SettingsPreset<TSettings>>();

        /// <summary>
        /// Settings used whenever no preset override is active. It has no setter, so on load
        /// Json.NET populates this existing instance under the "Settings" key.
        /// </summary>
        [JsonProperty("Settings")]
        public TSettings DefaultSettings { get; } = new TSettings();

        /// <summary>
        /// Holds the latest axis values and the chart and activity data; written by GetMotionState
        /// and UpdateUIData.
        /// </summary>
        public MotionEffectState EffectState { get; } = new MotionEffectState();

        
        /// <summary>
        /// The filters below keep their own state per effect; ResetStates replaces the smoothing
        /// filter and resets washout.
        /// </summary>
        protected FilterBasicWashout washout = new SimHub.Plugins.Motion.Effects.Filters.FilterBasicWashout();
        private FilterBasicSmoothing smoothing = new FilterBasicSmoothing();
        private FilterBasicInOutScaling inOutScaling = new SimHub.Plugins.Motion.Effects.Filters.FilterBasicInOutScaling();
        private FilterCorrectionCurve postProcessing = new SimHub.Plugins.Motion.Effects.Filters.FilterCorrectionCurve();
        private FilterBasicProgressiveAcceleration basicProgressiveAcceleration = new SimHub.Plugins.Motion.Effects.Filters.FilterBasicProgressiveAcceleration();
        /// <summary>
        /// Collects every axis any frame has produced; it only grows until ResetStates clears it.
        /// </summary>
        private HashSet<MotionAxis> motionAxes = new HashSet<MotionAxis>();
        /// <summary>
        /// Reused list returned by the settings-based GetMotionState; it is cleared on the next
        /// call, so callers must copy anything they keep across frames.
        /// </summary>
        private List<MotionEffectComponent> GetMotionStateResult = new List<MotionEffectComponent>();
        /// <summary>
        /// Seeds the smoothing filter for one target and axis so smoothing continues from
        /// initialValue.
        /// </summary>
        protected void ResetSmoothing(MotionTarget target, MotionAxis motionAxis, double initialValue)
        {
            smoothing.Reset(target, motionAxis, initialValue);
        }

        public virtual string AxisIcon => null;

        /// <summary>
        /// Two reusable lists passed with the current AxisValues to SwapAndUpdate when EffectState
        /// is refreshed.
        /// </summary>
        List<MotionEffectComponent> AxisValuesBuffer1 { get; } = new List<MotionEffectComponent>();
        List<MotionEffectComponent> AxisValuesBuffer2 { get; } = new List<MotionEffectComponent>();

        private bool _IsMutedByIsolatedEffect;
        private bool _IsIsolated;
        private bool _IsDeserializing;
        private bool _AvailableOnCurrentGame = true;

        /// <summary>
        /// With child outputs, each output is checked against the geometry of its own target and
        /// the effect counts as available if any output is. AllChildOutputsDisabled is true when
        /// every available output is disabled, which also holds when none is available: outputs A
        /// (available, disabled) and B (unavailable, enabled) give true. Without child outputs the
        /// effect's own target and AvailableOnCurrentPlatform decide. The target indicator shows
        /// only for primary-platform effects when a secondary geometry exists.
        /// </summary>
        public void UpdateCurrentPlatform(MotionDevice device)
        {
            var childOutputs = ChildOutputs;
            if (childOutputs is { Count: >0 })
            {
                bool available = false;
                foreach (var output in childOutputs)
                {
                    var geometry = device.GetGeometry(output.MotionTarget);
                    output.IsAvailableOnCurrentPlatform = geometry != null && output.AvailableOnCurrentPlatform(geometry);
                    if (output.IsAvailableOnCurrentPlatform)
                        available = true;
                    output.AttachedGeometry = geometry;
                }

                AllChildOutputsDisabled = childOutputs.Count > 0 && childOutputs.Where(i => i.IsAvailableOnCurrentPlatform).All(i => !i.IsEnabled);
                this.IsAvailableOnCurrentPlatform = available;
            }
            else
            {
                var geometry = device.GetGeometry(MotionTarget);
                this.IsAvailableOnCurrentPlatform = geometry != null && AvailableOnCurrentPlatform(geometry);
            }

            ShowMotionTargetIndicator = MotionCategory == MotionCategory.MotionPrimaryPlatform && device.SecondaryGeometry != null;
        }

        /// <summary>
        /// Null by default; subclasses override it to return information text.
        /// </summary>
        public virtual string InformationText
        {
            get { return null; }
        }

        private bool _IsExpanded;
        private bool _ChildExpanded;

        /// <summary>
        /// Locks the child output settings collection of the current Settings while resetting. A
        /// fresh instance of the runtime type loads the defaults for the profile's family, and its
        /// settings are serialized and populated into this effect's current settings; the enabled
        /// flag is saved and restored so a reset never turns the effect on or off. Activator
        /// requires the runtime type to have a parameterless constructor.
        /// </summary>
        public void ResetSettings()
        {
            lock (Settings.ChildOuputSettingsStore.ChildOutputSettings)
            {
                var tmpEffect = (MotionEffectBase<TSettings>)Activator.CreateInstance(GetType());
                tmpEffect.LoadDefaultSettings(ParentProfile.TargetGameFamily);

                bool active = this.Settings.IsEnabled;
                var serialized = JToken.FromObject(tmpEffect.Settings);
                this.ApplySettings();
                serialized.Populate(this.Settings);

                this.Settings.IsEnabled = active;
            }
        }

        /// <summary>
        /// Starts false and changes only in UpdateCurrentPlatform. The setter re-announces link
        /// state for this effect, raises IsLinkedToParentEffectChanged for the parent's
        /// bookkeeping, then IsAvailableOnCurrentPlatformChanged, which linked children handle by
        /// re-evaluating their link and reapplying settings.
        /// </summary>
        public bool IsAvailableOnCurrentPlatform
        {
            get { return _IsAvailableOnCurrentPlatform; }
            private set
            {
                if (_IsAvailableOnCurrentPlatform == value)
                    return;
                _IsAvailableOnCurrentPlatform = value;

                NotifyPropertyChanged(nameof(CanBeLinkedToParentEffect));
                OnIsLinkedToParentEffectChanged();
                NotifyPropertyChanged(nameof(IsLinkedToParentEffect));
                NotifyPropertyChanged(nameof(IsLinkedToSameFamilyParentEffect));
                NotifyPropertyChanged(nameof(IsLinkedToDifferedFamilyParentEffect));

                OnIsAvailableOnCurrentPlatformChanged();
                NotifyPropertyChanged(nameof(IsAvailableOnCurrentPlatform));
            }
        }

        public void OnIsAvailableOnCurrentPlatformChanged()
            => IsAvailableOnCurrentPlatformChanged?.Invoke(this, new EventArgs());

        public event EventHandler IsAvailableOnCurrentPlatformChanged;
        
        /// <summary>
        /// Json.NET calls ShouldSerialize&lt;Name&gt; methods by convention; an empty preset
        /// dictionary is left out of the JSON.
        /// </summary>
        public bool ShouldSerializePresetSettings()
            => PresetSettings.Any();

        /// <summary>
        /// Exposes the presets under the untyped base SettingsPreset, each value passed through
        /// JsonCloneSimple.
        /// </summary>
        public Dictionary<string, SettingsPreset> GetPresetSettings()
            => PresetSettings.ToDictionary(i => i.Key, i => (SettingsPreset)i.Value.JsonCloneSimple());

        /// <summary>
        /// Does nothing when the source preset has no entry. Dictionary.Add throws when the
        /// destination code already has one.
        /// </summary>
        public void CopyPreset(ProfilePreset source, ProfilePreset destination)
        {
            if (PresetSettings.GetValueOrDefault(source.Code, null) is { } settings)
                PresetSettings.Add(destination.Code, settings.JsonCloneSimple());
        }

        /// <summary>
        /// Removing an unknown code is a no-op.
        /// </summary>
        public void ClearPresetSettings(string presetCode)
            => PresetSettings.Remove(presetCode);

        /// <summary>
        /// True until UpdateAvailability decides otherwise.
        /// </summary>
        [JsonIgnore]
        public bool AvailableOnCurrentGame
        {
            get { return _AvailableOnCurrentGame; }
            private set
            {
                if (_AvailableOnCurrentGame == value) return;
                _AvailableOnCurrentGame = value;
                NotifyPropertyChanged(nameof(AvailableOnCurrentGame));
            }
        }


        /// <summary>
        /// Capabilities are stored first so that subclass implementations of
        /// IsAvailableOnCurrentGame and UpdateCurrentGameOptions can read FeedbackCapabilities.
        /// </summary>
        public void UpdateAvailability(FeedbackCapabilities feedbackCapabilities)
        {
            FeedbackCapabilities = feedbackCapabilities;
            AvailableOnCurrentGame = IsAvailableOnCurrentGame(feedbackCapabilities);
            UpdateCurrentGameOptions(feedbackCapabilities);
        }

        /// <summary>
        /// Empty hook that receives the new capabilities after availability is set.
        /// </summary>
        public virtual void UpdateCurrentGameOptions(FeedbackCapabilities feedbackCapabilities)
        {
        }

        public abstract bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities);

        protected FeedbackCapabilities FeedbackCapabilities
        {
            get { return _FeedbackCapabilities; }
            private set
            {
                if (Equals(_FeedbackCapabilities, value)) return;
                _FeedbackCapabilities = value;
                NotifyPropertyChanged(nameof(FeedbackCapabilities));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No equality check: every assignment re-announces everything that depends on which
        /// settings object Settings returns and calls OnActivePresetChanged, even when the preset
        /// is unchanged. Not serialized.
        /// </summary>
        [JsonIgnore]
        public ProfilePreset ActivePreset
        {
            get { return _ActivePreset; }
            set
            {
                _ActivePreset = value;
                NotifyPropertyChanged(nameof(Settings));
                NotifyPropertyChanged(nameof(SmoothingLabel));
                NotifyPropertyChanged(nameof(NoiseFilterLabel));
                NotifyPropertyChanged(nameof(WashoutLabel));
                NotifyPropertyChanged(nameof(SettingsBase));
                NotifyPropertyChanged(nameof(OverridePresetSettings));
                NotifyPropertyChanged(nameof(RangeLabel));
                NotifyPropertyChanged(nameof(CanOverridePresetSettings));

                OnActivePresetChanged();

                NotifyPropertyChanged(nameof(ActivePreset));
            }
        }

        /// <summary>
        /// By default reapplies settings, which drops the running copy and raises SettingsChanged.
        /// </summary>
        protected virtual void OnActivePresetChanged()
        {
            ApplySettings();
        }

        /// <summary>
        /// False when there is no active preset code or no stored entry for it. The setter writes
        /// only when a preset code exists and creates the entry on demand; without one it just
        /// raises the notification and the value stays false.
        /// </summary>
        [JsonIgnore]
        public bool OverridePresetSettings
        {
            get => GetCurrentPresetOrNull()?.Override ?? false;
            set
            {
                if (OverridePresetSettings == value) return;
                // To prevent writing data only if we have at least 1 preset
                if (ActivePreset?.Code is not null)
                {
                    // A newly added entry has no PresetSettings yet; the Settings getter fills it
                    // from DefaultSettings on first read.
                    var settings = GetCurrentPresetOrNull() ??
                        PresetSettings.GetOrAdd(ActivePreset.Code, () => new SettingsPreset<TSettings>());
                    settings.Override = value;

                    RaisePropertyChanged(this, nameof(Settings));
                    RaisePropertyChanged(this, nameof(SettingsBase));

                    NotifyPropertyChanged(nameof(SmoothingLabel));
                    NotifyPropertyChanged(nameof(NoiseFilterLabel));
                    NotifyPropertyChanged(nameof(RangeLabel));
                    NotifyPropertyChanged(nameof(WashoutLabel));
                    ApplySettings();
                }
                NotifyPropertyChanged(nameof(OverridePresetSettings));
            }
        }

        [JsonIgnore]
        public bool CanOverridePresetSettings => !string.IsNullOrEmpty(ActivePreset?.Code);

        /// <summary>
        /// With an override for the active preset, the preset's settings are created on first read
        /// from DefaultSettings, so an override starts from the current defaults. The first time an
        /// object is bound to this effect it gets InitSettings and Upgrade and the running copy is
        /// dropped, so reading Settings after a preset switch also forces the next frame to
        /// rebuild. Example: preset "P" with Override true and no settings gives a clone of the
        /// defaults, initialized and upgraded; later reads return that same object.
        /// </summary>
        [JsonIgnore]
        public TSettings Settings
        {
            get
            {
                if (CanOverridePresetSettings && GetCurrentPresetOrNull() is { Override: true } settings)
                {
                    settings.PresetSettings ??= DefaultSettings.JsonCloneSimple();

                    if (!ReferenceEquals(settings.PresetSettings.Effect, this))
                    {
                        settings.PresetSettings.Effect = this;
                        InitSettings(settings.PresetSettings);
                        Upgrade(settings.PresetSettings);
                        RunningSettings = null;
                    }

                    settings.PresetSettings.Effect = this;
                    settings.PresetSettings.PresetName = ActivePreset?.Name;
                    return settings.PresetSettings;
                }

                if (!ReferenceEquals(DefaultSettings.Effect, this))
                {
                    DefaultSettings.Effect = this;
                    RunningSettings = null;
                }

                return DefaultSettings;
            }
        }

        /// <summary>
        /// Null when no preset is active or the active preset has no stored entry.
        /// </summary>
        private SettingsPreset<TSettings> GetCurrentPresetOrNull()
            => ActivePreset?.Code is not null
                ? PresetSettings.GetValueOrDefault(ActivePreset.Code, null)
                : null;

        /// <summary>
        /// Frame-time snapshot made by GetRunningCopy; null means stale. ApplySettings and the
        /// Settings getter clear it whenever the source settings may have changed.
        /// </summary>
        [JsonIgnore]
        TSettings RunningSettings
        {
            get { return _RunningSettings; }
            set
            {
                if (Equals(_RunningSettings, value)) return;
                _RunningSettings = value;
                NotifyPropertyChanged(nameof(RunningSettings));
            }
        }

        private TSettings _RunningSettings;

        /// <summary>
        /// Same object as Settings, typed as the base class; children read it through
        /// ParentEffect.SettingsBase when syncing.
        /// </summary>
        public MotionEffectSettingsBase SettingsBase
        {
            get { return Settings; }
        }

        /// <summary>
        /// Runtime-only; this class only stores it and raises the notification.
        /// </summary>
        [JsonIgnore]
        public SupportedGameManager CurrentGame
        {
            get { return _CurrentGame; }
            set
            {
                if (Equals(_CurrentGame, value)) return;
                _CurrentGame = value;
                NotifyPropertyChanged(nameof(CurrentGame));
            }
        }

        private SupportedGameManager _CurrentGame;

        #endregion

        #region Internal read write

        /// <summary>
        /// Returning false makes GetMotionState ignore the kind gain passed in.
        /// </summary>
        public virtual bool ApplyKindGain(TSettings runningSettings) => true;

        /// <summary>
        /// Builds the running copy lazily from the current Settings, raises RunningSettingsChanged
        /// and arms the flag that HasSettingsChanged reports once.
        /// </summary>
        private TSettings GetRunningSettings(ITimeData timeData)
        {
            var settings = RunningSettings;
            if (settings == null)
            {
                MotionLogging.Current.Debug("Refreshing settings for "  + GetType().ToString());
                settings = (TSettings)Settings.GetRunningCopy();
                RunningSettings = settings;
                RunningSettingsChanged?.Invoke(this, EventArgs.Empty);
                shouldStartTransition = true;
            }

            return settings;
        }

        public event EventHandler RunningSettingsChanged;

        /// <summary>
        /// Written to the JSON so the saved entry carries the runtime type's name.
        /// </summary>
        [JsonProperty]
        public string TypeName => GetType().Name;

        /// <summary>
        /// Read-and-clear: returns true once after each rebuild of the running settings, then false
        /// until the next rebuild.
        /// </summary>
        public bool HasSettingsChanged()
        {
            var r = shouldStartTransition;
            shouldStartTransition = false;
            return r;
        }

        /// <summary>
        /// Returns the live set rather than a copy; ResetStates clears it.
        /// </summary>
        public HashSet<MotionAxis> GetLastGeneratedAxis()
        {
            return motionAxes;
        }

        /// <summary>
        /// Records every produced axis, then writes OutputValueWithGain on the returned components.
        /// With Gain 80, OutputValue 0.5 and kindGain 1.2 the result is 0.8 × 0.5 × 1.2 = 0.48, or
        /// 0.4 when ApplyKindGain returns false. Disabled or muted effects yield an empty list, so
        /// nothing is scaled.
        /// </summary>
        public virtual IList<MotionEffectComponent> GetMotionState(IMotionGeometry geometry, IMotionInputData data, AxisCapabilities axisCapabilities,double kindGain)
        {
            var runningSettings = GetRunningSettings(data.TimeData);
            var components = GetMotionState(runningSettings, geometry, data, axisCapabilities);
            foreach (var motionEffectComponent in components)
            {
                motionAxes.Add(motionEffectComponent.MotionAxis);
            }

            
            if (!ApplyKindGain(runningSettings))
                kindGain = 1;
            double gain = runningSettings.Gain / 100.0;
            for (int index = 0; index < components.Count; index++)
            {
                MotionEffectComponent component = components[index];
                component.OutputValueWithGain = gain * component.OutputValue * kindGain;
            }

            return components;
        }

        /// <summary>
        /// Runs the filter chain with the running settings but applies no gain and does not touch
        /// EffectState.
        /// </summary>
        public virtual IList<MotionEffectComponent> GetComponents(IMotionGeometry geometry, IMotionInputData data, AxisCapabilities axisCapabilities, Action<IEnumerable<MotionEffectComponent>> beforeScaling)
        {
            var runningSettings = GetRunningSettings(data.TimeData);
            return GetComponents(runningSettings, geometry, data, axisCapabilities, beforeScaling);
        }
        

        /// <summary>
        /// Null by default; when set, CompleteName puts it before the name.
        /// </summary>
        public virtual string AxisNamePrefix => null;

        /// <summary>
        /// For a secondary target with prefix " Surge " and name "Braking " this gives "Secondary
        /// Surge - Braking"; without a prefix the name is appended untrimmed.
        /// </summary>
        public string CompleteName => (MotionTarget == MotionTarget.Secondary ? "Secondary " : "") + (!string.IsNullOrWhiteSpace(AxisNamePrefix) ? (AxisNamePrefix?.Trim() + " - " + Name?.Trim()).Trim() : Name);

        public string DisplayName => (MotionTarget == MotionTarget.Secondary ? "Secondary " : "") + Name?.Trim();

        /// <summary>
        /// Primary unless overridden; selects the geometry in UpdateCurrentPlatform and the
        /// "Secondary " prefix in the names.
        /// </summary>
        public virtual MotionTarget MotionTarget => MotionTarget.Primary;

        public MotionEffectFilteredCollection Owner
        {
            get { return _Owner; }
            set
            {
                if (Equals(_Owner, value)) return;
                _Owner = value;
                NotifyPropertyChanged(nameof(Owner));
            }
        }

        /// <summary>
        /// Set only in UpdateCurrentPlatform.
        /// </summary>
        public bool ShowMotionTargetIndicator
        {
            get { return _ShowMotionTargetIndicator; }
            private set
            {
                if (_ShowMotionTargetIndicator == value) return;
                _ShowMotionTargetIndicator = value;
                NotifyPropertyChanged(nameof(ShowMotionTargetIndicator));
            }
        }

        /// <summary>
        /// True when any child currently holds a live link; recomputed on read, so it depends on
        /// UpdateLinkedEffectsState being raised.
        /// </summary>
        public bool HasLinkedEffects => ChildEffects.Any(i => i.IsLinkedToParentEffect);

        /// <summary>
        /// Stored and announced only; this class does not read it.
        /// </summary>
        MotionEffectFilteredCollection _LogicalCollection;
        public MotionEffectFilteredCollection LogicalCollection
        {
            get { return _LogicalCollection; }
            set
            {
                if (Equals(_LogicalCollection, value)) return;
                _LogicalCollection = value;
                NotifyPropertyChanged(nameof(LogicalCollection));
            }
        }

        /// <summary>
        /// Recomputed by UpdateCurrentPlatform and PrepareChildOutputs with the same rule.
        /// </summary>
        [JsonIgnore]
        public bool AllChildOutputsDisabled
        {
            get => _AllChildOutputsDisabled;
            private set
            {
                if (_AllChildOutputsDisabled == value) return;
                _AllChildOutputsDisabled = value;
                NotifyPropertyChanged(nameof(AllChildOutputsDisabled));
            }
        }


        private bool _ShowMotionTargetIndicator;
        private bool _AllChildOutputsDisabled;
        private bool _IsAvailableOnCurrentPlatform = false;
        private ProfilePreset _ActivePreset;
        
        /// <summary>
        /// A disabled effect returns an empty list and leaves EffectState holding its last values.
        /// A muted effect still computes its components, so filter state keeps advancing and the
        /// charts keep showing them, but it returns nothing for output.
        /// </summary>
        public virtual IList<MotionEffectComponent> GetMotionState(TSettings runningSettings, IMotionGeometry geometry, IMotionInputData data, AxisCapabilities axisCapabilities)
        {
            GetMotionStateResult.Clear();
            if (runningSettings.IsEnabled)
            {
                GetMotionStateResult.AddRange(GetComponents(runningSettings, geometry, data, axisCapabilities));
                if (runningSettings.IsMutedByIsolatedEffect)
                {
                    EffectState.AxisValues = GetMotionStateResult.SwapAndUpdate(EffectState.AxisValues, AxisValuesBuffer1, AxisValuesBuffer2);
                    GetMotionStateResult.Clear();
                }
                else
                {
                    EffectState.AxisValues = GetMotionStateResult.SwapAndUpdate(EffectState.AxisValues, AxisValuesBuffer1, AxisValuesBuffer2);
                }
            }
            return GetMotionStateResult;
        }

        /// <summary>
        /// Filter order is acceleration (stepped by the clamped frame time), smoothing, the
        /// beforeScaling callback, soft-limit scaling, then the correction curve, and
        /// AfterProcessing last. Whether a stage runs depends on the current Settings, while
        /// smoothing and scaling take their parameters from runningSettings; the acceleration and
        /// correction-curve stages take theirs from the current Settings. The callback therefore
        /// sees values after smoothing but before scaling.
        /// </summary>
        public IList<MotionEffectComponent> GetComponents(TSettings runningSettings, IMotionGeometry geometry, IMotionInputData data, AxisCapabilities axisCapabilities, Action<IEnumerable<MotionEffectComponent>> beforeScaling = null)
        {
            IList<MotionEffectComponent> r = GetMotionComponentsCore(geometry, data, runningSettings, axisCapabilities).ToList();

            if (this.Settings is IAccelerationEffectSettings acceleratedSettings)
                r = basicProgressiveAcceleration.Process(data.TimeData.ClampedDtSeconds, acceleratedSettings, r);

            if (this.CanSmooth)
                r = this.smoothing.Process(runningSettings as ISmoothingEffectSettings, r);

            beforeScaling?.Invoke(r);

            if (Settings.ShowSoftLimitSettings)
                r = this.inOutScaling.Process(r, runningSettings as ISoftLimitSettings);

            if (this.Settings is ICorrectionCurve correctionCurveSettings && correctionCurveSettings.CorrectionCurve.IsFilterActive && Settings.ShowCorrectionCurve)
            {
                r = postProcessing.Process(r, correctionCurveSettings);
            }

            AfterProcessing(r);

            return r;
        }

        /// <summary>
        /// Empty hook that receives the final list after every filter.
        /// </summary>
        public virtual void AfterProcessing(IList<MotionEffectComponent> values)
        {
        }

        /// <summary>
        /// Empty hook run at the start of UpdateUIData.
        /// </summary>
        public virtual void UpdateUIDataInternal()
        {
        }

        /// <summary>
        /// UpdateUIData sets the decay rate to 1.5 before every Update, so that is the rate the
        /// detector runs with; the 0.1 hold time stays.
        /// </summary>
        PeakDetector detector = new PeakDetector
        {
            DecayRatePerSecond = 3,
            HoldTime = 0.1
        };

        /// <summary>
        /// Syncs one chart per target and axis pair with the latest values, adding missing charts,
        /// removing charts whose pair vanished and ordering them like the values. This is skipped
        /// while the chart is frozen, but the activity meters below update regardless.
        /// </summary>
        public void UpdateUIData(TimeData timeData)
        {
            UpdateUIDataInternal();
            var effectState = this.EffectState;
            var axisValues = effectState.AxisValues;
            if (!effectState.ChartController.Freeze)
            {
                if (axisValues != null)
                {
                    for (int i = 0; i < axisValues.Count; i++)
                    {
                        var axisValue = axisValues[i];

                        var chart = effectState.Axis.FirstOrDefaultFast(i => i.MotionAxis == axisValue.MotionAxis && i.MotionTarget == axisValue.MotionTarget );
                        if (chart == null)
                        {
                            chart = new ComponentChart()
                            {
                                MotionAxis = axisValue.MotionAxis,
                                MotionTarget = axisValue.MotionTarget,
                            };
                            effectState.Axis.Add(chart);
                        }

                        // The negative scales are negated here, so a ScaleToNegative of 2 puts the
                        // output chart's bottom line at -2.
                        chart.AxisInputChartPoints.BottomBoundLine = -axisValue.ScaleFromNegative;
                        chart.AxisOutputChartPoints.BottomBoundLine = -axisValue.ScaleToNegative;
                        chart.AxisInputChartPoints.TopBoundLine = axisValue.ScaleFromPositive;
                        chart.AxisOutputChartPoints.TopBoundLine = axisValue.ScaleToPositive;

                        chart.AxisInputChartPoints.AddPoint(axisValue.SourceValue);
                        chart.AxisOutputChartPoints.AddPoint(axisValue.OutputValue);
                    }
                    // Walks the charts by index while removing; stepping the index back after a
                    // removal keeps the chart that shifted into that slot from being skipped.
                    for (int i = 0; i < effectState.Axis.Count; i++)
                    {
                        var curEffectState = effectState.Axis[i];
                        var matchingAxisValue = axisValues.FirstOrDefaultFast(i => i.MotionAxis == curEffectState.MotionAxis && i.MotionTarget == curEffectState.MotionTarget);
                        if (matchingAxisValue == null)
                        {
                            effectState.Axis.Remove(curEffectState);
                            i--;
                        }
                    }
                    // Orders the charts by the position of their matching value, so they follow
                    // the order in which the effect produced its components.
                    effectState.Axis.Sort((a,b)=> {
                        var aId = axisValues.FindIndex((v)=>v.MotionAxis == a.MotionAxis && v.MotionTarget == a.MotionTarget);
                        var bId = axisValues.FindIndex((v)=>v.MotionAxis == b.MotionAxis && v.MotionTarget == b.MotionTarget);
                        return aId.CompareTo(bId);
                    });
                }
                effectState.ChartController.RequestRender();
            }

            // Activity uses only the first component. Missing output scales count as 1 and the
            // divisor never drops below 1: with ScaleToPositive 2 and OutputValue 1 activity is
            // 0.5, while scales of 0.5 give a divisor of 1.
            if (axisValues != null && ParentProfile.Settings.IsEnabled && axisValues.Count > 0)
            {
                var k = axisValues[0];
                if (k != null)
                {
                    var negativeMax = k.ScaleToNegative ?? 1;
                    var positiveMax = k.ScaleToPositive ?? 1;
                    var highest = Math.Max(1, Math.Max(Math.Abs(negativeMax), Math.Abs(positiveMax)));

                    effectState.ActivityValue = k.OutputValue / highest;

                    effectState.LastInValue = k.SourceValue;
                    effectState.LastOutValue = k.OutputValue;

                    // Keep 5 frames
                    var activityValueQueue = effectState.ActivityValueQueue;

                    // Keeps the last five activity values and takes the largest magnitude among
                    // them.
                    activityValueQueue.Enqueue(effectState.ActivityValue);
                    if (activityValueQueue.Count > 5)
                        activityValueQueue.Dequeue();

                    double h = 0;
                    foreach (var value in activityValueQueue)
                    {
                        var absValue = Math.Abs(value);
                        if (absValue > h)
                            h = absValue;
                    }

                    // Exponential smoothing weighted 3 to 1 toward the old value: 0.4 previous and
                    // a peak of 0.8 give (1.2 + 0.8) / 4 = 0.5.
                    effectState.AbsActivityValue = (effectState.AbsActivityValue * 3 + h) / 4;

                    detector.DecayRatePerSecond = 1.5;
                    detector.Update(effectState.AbsActivityValue, timeData.DtSeconds);
                    effectState.AbsActivityValuePeak = detector.Peak;
                }
            }
            else
            {
                // With the profile disabled or no values, the meters drop to zero and the history
                // is cleared; the detector's last peak stays in AbsActivityValuePeak.
                effectState.AbsActivityValue = 0;
                effectState.ActivityValue = 0;
                effectState.ActivityValueQueue.Clear();
            }
        }

        /// <summary>
        /// Produces the raw components for one frame before any filtering, using the running
        /// settings.
        /// </summary>
        protected abstract IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, TSettings settings, AxisCapabilities axisCapabilities);

        /// <summary>
        /// Empty hook applied to DefaultSettings in Init and to each preset settings object when it
        /// is first bound.
        /// </summary>
        protected virtual void Upgrade(TSettings settings)
        {
        }

        /// <summary>
        /// Set when running settings are rebuilt; cleared by HasSettingsChanged.
        /// </summary>
        bool shouldStartTransition;

        /// <summary>
        /// New for each instance and not serialized, so it differs after every load.
        /// </summary>
        [JsonIgnore]
        public Guid EffectInstanceId { get; } = Guid.NewGuid();

        /// <summary>
        /// Skipped during deserialization. Otherwise it re-announces labels, settings and names,
        /// rebinds child outputs, drops the running copy so the next frame rebuilds it, and raises
        /// SettingsChanged, which makes linked children re-sync.
        /// </summary>
        public virtual void ApplySettings()
        {
            if (IsDeserializing)
                return;
            NotifyPropertyChanged(nameof(SmoothingLabel));
            NotifyPropertyChanged(nameof(RangeLabel));
            NotifyPropertyChanged(nameof(NoiseFilterLabel));
            NotifyPropertyChanged(nameof(WashoutLabel));
            NotifyPropertyChanged(nameof(Settings));
            NotifyPropertyChanged(nameof(SettingsBase));
            NotifyPropertyChanged(nameof(Name));
            NotifyPropertyChanged(nameof(CompleteName));
            NotifyPropertyChanged(nameof(DisplayName));
            
            PrepareChildOutputs();

            RunningSettings = null;
            SettingsChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Child output settings are looked up by position, so reordering ChildOutputs attaches
        /// different stored settings. Secondary-target outputs always go to the secondary
        /// collection; primary ones are routed by category, with Heave, Pitch and Surge sharing the
        /// primary collection, and an unlisted category throws, though only when a parent profile
        /// is set. DeleteUnrequested runs after every output has been requested from the store.
        /// </summary>
        private void PrepareChildOutputs()
        {
            var c = ChildOutputs;
            if (c != null)
            {
                int childId = 0;
                foreach (var childOutput in c)
                {
                    childOutput.ChildOuputSettings = this.Settings.ChildOuputSettingsStore.GetChildOutputSettings(childId, childOutput, childOutput.MotionTarget, childOutput.ChildOutputCategory, childOutput.DefaultOutputValue);
                    childOutput.ChildOuputSettings.Effect = this;
                    childOutput.ChildOuputSettings.ChildOutput = childOutput;
                    if (ParentProfile != null)
                    {
                        if (childOutput.MotionTarget == MotionTarget.Secondary)
                        {
                            childOutput.FriendlyCollection = ParentProfile.SecondaryPlatormEffects;
                        }
                        else
                        {
                            switch (childOutput.ChildOutputCategory)
                            {
                                case ChildOutputCategory.Heave:
                                    childOutput.FriendlyCollection = ParentProfile.PrimaryPlatormEffects;
                                    break;
                                case ChildOutputCategory.DedicatedSurge:
                                    childOutput.FriendlyCollection = ParentProfile.ExtraAxisSurgeEffects;
                                    break;
                                case ChildOutputCategory.DedicatedSurgeSecondary:
                                    childOutput.FriendlyCollection = ParentProfile.ExtraAxisSurgeSecondaryEffects;
                                    break;
                                case ChildOutputCategory.BeltTensionner:
                                    childOutput.FriendlyCollection = ParentProfile.BeltTensionerEffects;
                                    break;
                                case ChildOutputCategory.Pitch:
                                    childOutput.FriendlyCollection = ParentProfile.PrimaryPlatormEffects;
                                    break;
                                case ChildOutputCategory.Surge:
                                    childOutput.FriendlyCollection = ParentProfile.PrimaryPlatormEffects;
                                    break;
                                case ChildOutputCategory.DecicatedHeave:
                                    childOutput.FriendlyCollection = ParentProfile.ExtraAxisHeaveEffects;
                                    break;
                                case ChildOutputCategory.DedicatedPitch:
                                    childOutput.FriendlyCollection = ParentProfile.ExtraAxisPitchEffects;
                                    break;
                                case ChildOutputCategory.DedicatedRoll:
                                    childOutput.FriendlyCollection = ParentProfile.ExtraAxisRollEffects;
                                    break;
                                default:
                                    throw new NotImplementedException("Unknown Child Output Category");
                            }
                        }
                    }

                    childId++;
                }
                this.Settings.ChildOuputSettingsStore.DeleteUnrequested();
                AllChildOutputsDisabled = c.Count > 0 && c.Where(i => i.IsAvailableOnCurrentPlatform).All(i => !i.IsEnabled);
            }
        }

        /// <summary>
        /// The base returns a new empty list on each read, so effects that do not override it take
        /// the single-target branches; callers read it once into a local.
        /// </summary>
        [JsonIgnore]
        public virtual IList<ChildOutput> ChildOutputs => new List<ChildOutput>();


        public event EventHandler SettingsChanged;

        /// <summary>
        /// CallerMemberName fills the name with the calling member when none is passed.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }

        /// <summary>
        /// Replaces the smoothing filter with a new instance, dropping its per-axis history, resets
        /// dynamic range compression when the effect has it, forgets the generated axes, resets
        /// washout, then runs the subclass hook.
        /// </summary>
        public void ResetStates()
        {
            smoothing = new FilterBasicSmoothing();
            if (this is IDynamicRangeCompressionEffect dynamicRangeCompressionEffect)
                dynamicRangeCompressionEffect.DynamicRangeCompressionHelper.ResetStatesCore();
            motionAxes.Clear();
            washout.Reset();
            ResetStatesCore();
        }

        /// <summary>
        /// Empty hook run last by ResetStates.
        /// </summary>
        public virtual void ResetStatesCore()
        {
        }

        /// <summary>
        /// Lets the sender be chosen; within this class it is always this effect.
        /// </summary>
        protected virtual void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        // Previous value

        TSettings lastSettings;
        private FeedbackCapabilities _FeedbackCapabilities;

        /// <summary>
        /// Called from Init for the default settings and from the Settings getter for each preset
        /// settings object when it is first bound.
        /// </summary>
        protected abstract void InitSettings(TSettings initializedSettings);
        public abstract string Icon { get; }
        public abstract System.Windows.Controls.Control SettingsControl { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        /// <summary>
        /// Compared with the parent's value in the family checks, and decides in
        /// UpdateCurrentPlatform whether the target indicator can show.
        /// </summary>
        public abstract MotionCategory MotionCategory { get; }
    }
}
