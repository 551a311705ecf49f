using GameReaderCommon;
using GameReaderCommon.Feedback;
using log4net.Appender;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OxyPlot;
using Simhub.Plugins.Motion.Models;
using SimHub.Plugins;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Core.UI;
using SimHub.Plugins.Motion.Effects.Implementations;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltCommon;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.PitchRoll;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Sway;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLCommon;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Yaw;
using SimHub.Plugins.Motion.Geometry.Null;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.MotionCompensation.OpenVR;
using SimHub.Plugins.Motion.MotionCompensation.OpenXR;
using SimHub.Plugins.Motion.MotionPresets;
using SimHub.Plugins.Motion.Outputs;
using SimHub.Plugins.Motion.Outputs.ControllersAggregator;
using SimHub.Plugins.Motion.Setup;
using SimHub.Plugins.Motion.UI;
using SimHub.Plugins.Motion.UI.CompactView;
using SimHub.Plugins.Motion.UI.Configuration;
using SimHub.Plugins.ProfilesCommon;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using SimHub.WitMotion;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TaltaZa;
using TaltaZa.Extensions;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Simhub.Plugins.Motion.Settings
{
    /// <summary>
    /// This class is the platform's persisted settings object (Json.NET; JsonIgnore members are
    /// rebuilt at runtime). It is also the provider that creates new motion effects profiles,
    /// possibly from manufacturer templates.
    /// </summary>
    [DebuggerDisplay("MotionDevice Id = {DeviceId}, Name = {Name}")]
    public class MotionDevice : ProfileSettingsBase<MotionEffectsProfile, MotionDevice>, IProfileCreationProvider<MotionEffectsProfile>
    {
        /// <summary>
        /// OnDeserialized runs the legacy preset-trace migration only when the loaded
        /// HardwarePresetTrackingMigrationVersion is below this value, then raises the stored value
        /// to it.
        /// </summary>
        private const int CurrentHardwarePresetTrackingMigrationVersion = 1;

        private bool hideHapticsWarning;

        /// <summary>
        /// Persisted flag with change notification; the setter returns early when the value is
        /// unchanged, as every setter in this class does.
        /// </summary>
        public bool HideHapticsWarning { get => hideHapticsWarning; set { if (hideHapticsWarning == value) return; hideHapticsWarning = value; RaisePropertyChanged(nameof(HideHapticsWarning)); } }

        /// <summary>
        /// Built in the constructor with a reference to this device. Among its uses here are
        /// Close3DView before geometry is replaced and Update3DView at the end of InitOwners.
        /// </summary>
        [JsonIgnore]
        public MotionDeviceViewsManager MotionDeviceViewsManager { get; } 
        /// <summary>
        /// Owns the primary and secondary composite geometry behind GetGeometry and SetGeometry,
        /// and computes each frame's geometry result through UpdateCore.
        /// </summary>
        [JsonIgnore]
        public GeometryAggregator GeometryAggregator { get; }

        /// <summary>
        /// Raised by RaiseGeometryChanged, which InitOwners calls after every geometry or output
        /// change, once the cached axes and flags have been refreshed.
        /// </summary>
        public event EventHandler? OnGeometryChanged;

        /// <summary>
        /// Built in the constructor with this device; ShouldShowTrackProfiler reads its
        /// EnableTrackProfiler flag.
        /// </summary>
        public DevicePowerFeatures PowerFeatures { get; }

        [JsonIgnore]
        public bool ShouldShowTrackProfiler => PowerFeatures.EnableTrackProfiler;

        /// <summary>
        /// ShouldShowTrackProfiler is computed, so within this class only this method tells
        /// bindings that its value may have changed; call it whenever track profiler availability
        /// changes.
        /// </summary>
        public void OnTrackProfilerAvailableChanged()
        {
            RaisePropertyChanged(nameof(ShouldShowTrackProfiler));
        }

        private bool enableDryRunMode;
        /// <summary>
        /// The button captions depend on this flag, so the setter notifies both caption properties
        /// along with the flag itself.
        /// </summary>
        public bool EnableDryRunMode
        {
            get => enableDryRunMode; set
            {
                if (enableDryRunMode == value)
                {
                    return;
                }

                enableDryRunMode = value;
                RaisePropertyChanged(nameof(MotionDisableButtonText));
                RaisePropertyChanged(nameof(MotionEnableButtonText));
                RaisePropertyChanged(nameof(EnableDryRunMode));
            }
        }

        /// <summary>
        /// Name shown for the platform until the user renames it; the comparison is ordinal, so a
        /// change of letter case counts as a change.
        /// </summary>
        private string name = "Default platform setup";
        public string Name
        {
            get => name; set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Presets recorded by LoadPresets or by the legacy trace migration; empty for platforms
        /// configured by hand.
        /// </summary>
        private List<AppliedMotionHardwarePreset> lastAppliedHardwarePresets = new();

        /// <summary>
        /// The setter is private, and JsonProperty lets it be restored from the file. Assigning a
        /// new list also re-notifies the summary, template availability and suggestion properties,
        /// which all read this list.
        /// </summary>
        [JsonProperty]
        public List<AppliedMotionHardwarePreset> LastAppliedHardwarePresets
        {
            get => lastAppliedHardwarePresets;
            private set
            {
                if (Equals(lastAppliedHardwarePresets, value))
                {
                    return;
                }

                lastAppliedHardwarePresets = value;
                RaisePropertyChanged(nameof(AppliedHardwarePresetSummary));
                RaisePropertyChanged(nameof(HasProfileTemplates));
                RaisePropertyChanged(nameof(ShouldShowManufacturerProfileSuggestion));
                RaisePropertyChanged(nameof(LastAppliedHardwarePresets));
            }
        }

        /// <summary>
        /// True after LoadPresets or a successful legacy restore, and set false by the manual paths
        /// in ConfigureGeometry and ConfigureKinds. It gates the summary, the template lookup and
        /// the preset-based reconfiguration in TryReconfigureHardwarePresets.
        /// </summary>
        private bool isConfiguredFromHardwarePresets;

        [JsonProperty]
        public bool IsConfiguredFromHardwarePresets
        {
            get => isConfiguredFromHardwarePresets;
            private set
            {
                if (isConfiguredFromHardwarePresets == value)
                {
                    return;
                }

                isConfiguredFromHardwarePresets = value;
                RaisePropertyChanged(nameof(AppliedHardwarePresetSummary));
                RaisePropertyChanged(nameof(HasProfileTemplates));
                RaisePropertyChanged(nameof(ShouldShowManufacturerProfileSuggestion));
                RaisePropertyChanged(nameof(IsConfiguredFromHardwarePresets));
            }
        }

        /// <summary>
        /// A new device starts at the current version, so a device created in this session never
        /// runs the migration.
        /// </summary>
        private int hardwarePresetTrackingMigrationVersion = CurrentHardwarePresetTrackingMigrationVersion;

        /// <summary>
        /// DefaultValue(0) with Populate means a file without this property loads as 0. For
        /// example, an older file gives 0, and since 0 is below 1, the migration runs once and then
        /// stores 1.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(0)]
        private int HardwarePresetTrackingMigrationVersion
        {
            get => hardwarePresetTrackingMigrationVersion;
            set
            {
                if (hardwarePresetTrackingMigrationVersion == value)
                {
                    return;
                }

                hardwarePresetTrackingMigrationVersion = value;
                RaisePropertyChanged(nameof(HardwarePresetTrackingMigrationVersion));
            }
        }

        [JsonIgnore]
        public IEnumerable<AppliedMotionHardwarePreset> AppliedHardwarePresetSummary
        {
            // Returns an empty sequence unless the platform was configured from presets and a list
            // exists. On the first read it fills each entry's Icon by a case-insensitive
            // PresetName match against the provider's presets, leaving Icon null when no preset
            // matches.
            get
            {
                if (!IsConfiguredFromHardwarePresets || LastAppliedHardwarePresets == null)
                {
                    return Enumerable.Empty<AppliedMotionHardwarePreset>();
                }

                if (!appliedHardwarePresetIconsResolved)
                {
                    var availablePresets = MotionHardwarePresetsProvider.GetPresets();
                    foreach (var appliedPreset in LastAppliedHardwarePresets)
                    {
                        appliedPreset.Icon = availablePresets.FirstOrDefault(candidate =>
                            string.Equals(candidate.PresetName, appliedPreset.PresetName, StringComparison.OrdinalIgnoreCase))
                            ?.Icon;
                    }

                    // Caches the icon lookup for the life of this instance; LoadPresets and the
                    // legacy restore set the flag themselves because they already know the icons.
                    appliedHardwarePresetIconsResolved = true;
                }

                return LastAppliedHardwarePresets;
            }
        }

        /// <summary>
        /// A plain private field with no JsonProperty, so after loading it starts false and icons
        /// are resolved again on first access.
        /// </summary>
        private bool appliedHardwarePresetIconsResolved;

        /// <summary>
        /// Game families for which the user dismissed the manufacturer profile suggestion.
        /// </summary>
        private HashSet<GameFamily> dismissedManufacturerProfileSuggestions = new();

        /// <summary>
        /// A HashSet, so dismissing the same family twice stores it once.
        /// ShouldShowManufacturerProfileSuggestion returns false for any family in this set.
        /// </summary>
        [JsonProperty]
        public HashSet<GameFamily> DismissedManufacturerProfileSuggestions
        {
            get => dismissedManufacturerProfileSuggestions;
            private set
            {
                if (Equals(dismissedManufacturerProfileSuggestions, value))
                {
                    return;
                }

                dismissedManufacturerProfileSuggestions = value;
                RaisePropertyChanged(nameof(ShouldShowManufacturerProfileSuggestion));
                RaisePropertyChanged(nameof(DismissedManufacturerProfileSuggestions));
            }
        }

        public CompactViewSettings CompactViewSettings { get; } = new();
        public MMFViewerSettings MMFViewerSettings { get; } = new();

        public FiltersTracker FiltersTracker { get; } = new();

        /// <summary>
        /// Serialized under the explicit name "WindMotionAdapter". InitOwners and Init call its
        /// Init, and DataUpdate forwards game data to it only when HasWind is true.
        /// </summary>
        [JsonProperty(nameof(WindMotionAdapter))]
        public SimHub.Plugins.Motion.Wind.WindMotionAdapter WindMotionAdapter { get; } = new();

        /// <summary>
        /// Its Try is called each active Update frame, and its CurrentActive result is handed to
        /// GlobalMotionCompensationFilterSettings through SetCurrentMC.
        /// </summary>
        public MCGuesser mCGuesser { get; } = new();
        public GlobalMotionCompensationFilterSettings GlobalMotionCompensationFilterSettings { get; } = new();

        public PowerSettings PowerSettings { get; } = new();

        /// <summary>
        /// Its LastClose time is set in CloseOutput and compared by StartOutput against
        /// PowerSettings.DisconnectReconnectDelay to enforce the reconnect cooldown.
        /// </summary>
        [JsonIgnore]
        public LastCloseStorage LastCloseStorage { get; } = new();

        public MotionUIState MotionUIState { get; } = new();
        /// <summary>
        /// The single transition shared by Update, GetMotionState, UpdateTransitionToZero and
        /// IdleOrOffToStartTransition, so each StartTransition or Reset call affects whichever path
        /// runs next.
        /// </summary>
        public SwitchEffectResultTransition StateTransition { get; } = new(true, 0.15);

        /// <summary>
        /// Decides through ShouldBeIdling whether the platform should idle; ResetLastActivity is
        /// called when output starts or stops and when a calibration request is cleared.
        /// </summary>
        private IdleManager IdleManager = new IdleManager();

        /// <summary>
        /// This and OpenVRMC are the two entries of MotionCompensations, in that order, and both
        /// are updated every frame that sends output.
        /// </summary>
        public OpenXRMotionCompensation OpenXRMC { get; } = new();
        public OpenVRMotionCompensation OpenVRMC { get; } = new();
        [JsonIgnore]
        public MotionCompensationOverride MotionCompensationOverride { get; } = new();
        /// <summary>
        /// The motion sensor manager. Update initializes it each active frame and stops it when the
        /// device is inactive, and it feeds sensor values to the compensation updates.
        /// </summary>
        public WitMotionManager WitMotionManager { get; } = new WitMotionManager();
        [JsonIgnore]
        public SimulatedMotionStateAggregator SimulatedMotionStateAggregator { get; } = new();


        [JsonIgnore]
        public RemoteSimulatedMotionStateAggregator RemoteSimulatedMotionStateAggregator { get; } = new();

        /// <summary>
        /// The constructor and OnDeserialized hand this and SecondaryAutoMotionStateSettings to the
        /// primary and secondary simulated states.
        /// </summary>
        public AutoMotionStateSettings AutoMotionStateSettings { get; } = new(MotionTarget.Primary);
        public AutoMotionStateSettings SecondaryAutoMotionStateSettings { get; } = new(MotionTarget.Secondary);
        public QuickMotionTest QuickMotionTest { get; } = new();

        /// <summary>
        /// Turns the game input into a grouped motion state in Update; its LastMotionData and
        /// transitions are exposed to the UI and the debug window.
        /// </summary>
        internal EffectsProcessor EffectsProcessor { get; } = new();
        /// <summary>
        /// The last state sent toward the geometry; GetMotionState compares its StateKind with the
        /// new state's to decide when to start a transition.
        /// </summary>
        [JsonIgnore]
        internal GroupedMotionState LastState = new("Unknown");
        /// <summary>
        /// Earlier base geometries, keyed by the base geometry's type name. StorePastSettings fills
        /// this map and RestorePastSettings copies its entries back when the same type is chosen
        /// again.
        /// </summary>
        [JsonProperty]
        internal Dictionary<string, IMotionGeometry> PastGeometries { get; } = new();

        /// <summary>
        /// Same as PastGeometries but for the secondary geometry; kept apart so primary and
        /// secondary settings of the same type do not overwrite each other.
        /// </summary>
        [JsonProperty]
        internal Dictionary<string, IMotionGeometry> PastSecondaryGeometries { get; } = new();
        /// <summary>
        /// Earlier extra axes, keyed by the axis type name followed by its VariantName, so two
        /// variants of one axis type are stored separately.
        /// </summary>
        [JsonProperty]
        internal Dictionary<string, IMotionGeometryItem> PastAxis { get; } = new();

        [JsonProperty]
        internal Dictionary<string, IMotionGeometryItem> PastSecondaryAxis { get; } = new();

        /// <summary>
        /// Assigned from outside and not persisted. Enable, Update and ShowFilterDiag read it
        /// without a null check, so it must be set before any of them run.
        /// </summary>
        [JsonIgnore]
        public MotionPluginSettings MotionPluginSettings { get; set; }
        /// <summary>
        /// The managers are created first because they take this instance, and later members rely
        /// on them.
        /// </summary>
        public MotionDevice()
        {
            MotionDeviceViewsManager = new MotionDeviceViewsManager(this);
            GeometryAggregator = new GeometryAggregator(this);

            PowerFeatures = new DevicePowerFeatures(this);

            // The suggestion banner depends on the profile list, so it is refreshed both when the
            // AvailableProfilesChanged event fires and when the AvailableProfiles property is
            // notified.
            AvailableProfilesChanged += (sender, args) => RefreshManufacturerProfileSuggestion();
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(AvailableProfiles))
                {
                    RefreshManufacturerProfileSuggestion();
                }
            };

            // Links each simulated state to its auto motion settings; OnDeserialized repeats this
            // after loading.
            this.SimulatedMotionStateAggregator.PrimarySimulatedMotionState.AutoMotionStateSettings = this.AutoMotionStateSettings;
            this.SimulatedMotionStateAggregator.SecondarySimulatedMotionState.AutoMotionStateSettings = this.SecondaryAutoMotionStateSettings;

            // Fixed order: OpenXR first, then OpenVR; every per-frame loop walks this array by
            // index.
            MotionCompensations = [OpenXRMC, OpenVRMC];
        }

        /// <summary>
        /// Thin delegate to GeometryAggregator; elsewhere the code reads geometry through this
        /// method for either target rather than through the Geometry properties.
        /// </summary>
        public ICompositeGeometry GetGeometry(MotionTarget motionTarget)
        {
            return GeometryAggregator.GetGeometry(motionTarget);
        }

        public void SetGeometry(MotionTarget motionTarget, ICompositeGeometry compositeGeometry)
        {
            GeometryAggregator.SetGeometry(motionTarget, compositeGeometry);
        }

        /// <summary>
        /// The auto-motion links are restored before base handling. InitOwners then rebuilds caches
        /// from the loaded geometry and output. The migration runs last because it reads
        /// PresetSource values from them.
        /// </summary>
        protected override void OnDeserialized()
        {
            this.SimulatedMotionStateAggregator.PrimarySimulatedMotionState.AutoMotionStateSettings = this.AutoMotionStateSettings;
            this.SimulatedMotionStateAggregator.SecondarySimulatedMotionState.AutoMotionStateSettings = this.SecondaryAutoMotionStateSettings;

            base.OnDeserialized();
            InitOwners();
            this.RunHardwarePresetTrackingMigration();
        }

        /// <summary>
        /// The version is raised before the attempt, so a failing restore is not retried on every
        /// later load. Any exception is logged as a warning, and a failure of the logger itself is
        /// swallowed so that loading goes on.
        /// </summary>
        private void RunHardwarePresetTrackingMigration()
        {
            if (this.HardwarePresetTrackingMigrationVersion >= CurrentHardwarePresetTrackingMigrationVersion)
            {
                return;
            }

            this.HardwarePresetTrackingMigrationVersion = CurrentHardwarePresetTrackingMigrationVersion;

            try
            {
                this.TryRestoreLegacyHardwarePresetTrace();
            }
            catch (Exception e)
            {
                try
                {
                    SimHub.Motion.MotionLogging.Current.Warn($"Could not restore motion preset tracking from legacy traces. The existing platform configuration is unchanged: {e.Message}");
                }
                catch
                {
                    // The migration must be best-effort: never make profile loading depend on diagnostic logging.
                }
            }
        }

        /// <summary>
        /// Only runs for platforms with no preset tracking yet. It gathers every non-blank
        /// PresetSource from the primary and secondary sub-geometries and from each controller's
        /// settings, and with no sources it leaves everything as it is.
        /// </summary>
        private void TryRestoreLegacyHardwarePresetTrace()
        {
            if (this.IsConfiguredFromHardwarePresets || this.LastAppliedHardwarePresets?.Count > 0)
            {
                return;
            }

            try
            {
                var sources = new List<string>();
                AddPresetSources(this.Geometry, sources);
                AddPresetSources(this.SecondaryGeometry, sources);
                // LoadPresets writes the preset name into geometry items but the preset SourceFile
                // into controllers, so this list can hold both kinds of value for the provider to
                // resolve.
                if (this.Output?.AggregatedOutputs != null)
                {
                    sources.AddRange(this.Output.AggregatedOutputs
                        .Select(output => output.Output?.SettingsBase?.PresetSource)
                        .Where(source => !string.IsNullOrWhiteSpace(source)));
                }

                if (sources.Count == 0)
                {
                    return;
                }

                // The provider decides whether the traces map to known presets; when it cannot,
                // the platform stays untracked and the geometry and controllers are not touched.
                if (!MotionHardwarePresetsProvider.TryResolveLegacyPresetSources(sources, out var applied))
                {
                    return;
                }

                // Icons are marked resolved here on the assumption that the provider returned
                // complete entries, and the configured flag is set last so that the summary reads
                // the new list.
                this.LastAppliedHardwarePresets = applied;
                this.appliedHardwarePresetIconsResolved = true;
                this.IsConfiguredFromHardwarePresets = true;
                SimHub.Motion.MotionLogging.Current.Info($"Restored motion preset tracking from legacy geometry/controller traces: {string.Join(", ", this.LastAppliedHardwarePresets.Select(preset => preset.PresetName))}.");
            }
            catch (Exception e)
            {
                SimHub.Motion.MotionLogging.Current.Warn($"Could not restore motion preset tracking from legacy traces. The existing platform configuration is unchanged: {e.Message}");
            }
        }

        /// <summary>
        /// Appends the non-blank PresetSource of every sub-geometry item; a null geometry adds
        /// nothing, and duplicates are kept.
        /// </summary>
        private static void AddPresetSources(ICompositeGeometry geometry, ICollection<string> target)
        {
            if (geometry == null)
            {
                return;
            }

            foreach (string source in geometry.GetAllSubGeometries()
                .Select(item => item.SettingsBase?.PresetSource)
                .Where(source => !string.IsNullOrWhiteSpace(source)))
            {
                target.Add(source);
            }
        }

        /// <summary>
        /// Written only by UpdateDeviceState during the UI update; not persisted.
        /// </summary>
        private MotionDeviceState deviceState;

        [JsonIgnore]
        public MotionDeviceState DeviceState
        {
            // The protected setter also notifies the three properties derived from the state: the
            // display entry, IsRunning and IsNotStopped.
            get => deviceState; protected set
            {
                if (deviceState == value)
                {
                    return;
                }

                deviceState = value;
                RaisePropertyChanged(nameof(CurrentStateDisplay));
                RaisePropertyChanged(nameof(IsRunning));
                RaisePropertyChanged(nameof(IsNotStopped));
                RaisePropertyChanged(nameof(DeviceState));
            }
        }

        [JsonIgnore]
        public StateDisplay CurrentStateDisplay => MotionDeviceStateDisplay.Get(DeviceState);

        /// <summary>
        /// File dialog filter for motion profiles, in the Windows "label|pattern" form.
        /// </summary>
        public override string FileFilter => "Motion profile (*.shmotionprofile)|*.shmotionprofile";
        /// <summary>
        /// Each newly constructed device gets a fresh Guid; when loading, the stored value replaces
        /// it through the internal setter.
        /// </summary>
        [JsonProperty]
        public Guid DeviceId { get; internal set; } = Guid.NewGuid();

        [JsonIgnore]
        public override bool FilterByGameFamily => true;

        private ICompositeGeometry geometry;

        [JsonPropertyAttribute]
        public ICompositeGeometry Geometry
        {
            // The setter notifies IsValid and runs InitOwners before notifying Geometry, so
            // listeners of Geometry already see the refreshed axis caches.
            get => geometry;
            set
            {
                if (Equals(geometry, value))
                {
                    return;
                }

                geometry = value;
                RaisePropertyChanged(nameof(IsValid));
                InitOwners();
                RaisePropertyChanged(nameof(Geometry));
            }
        }
        private ICompositeGeometry _secondaryGeometry;

        [JsonPropertyAttribute]
        public ICompositeGeometry SecondaryGeometry
        {
            // IsValid does not depend on the secondary geometry, so only the caches (through
            // InitOwners) and the property itself are refreshed.
            get => _secondaryGeometry;
            set
            {
                if (Equals(_secondaryGeometry, value))
                {
                    return;
                }

                _secondaryGeometry = value;
                InitOwners();
                RaisePropertyChanged(nameof(SecondaryGeometry));
            }
        }

        private bool isEnabled;

        /// <summary>
        /// The user's request for motion, which is what Update acts on. Turning it off does not
        /// stop the output at once: Update ramps down and closes it over later frames.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled; set
            {
                if (isEnabled == value)
                {
                    return;
                }

                isEnabled = value;
                RaisePropertyChanged(nameof(IsNotStopped));
                RaisePropertyChanged(nameof(CanSwitch));
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Stays true after IsEnabled is cleared for as long as DeviceState still counts as
        /// running, for example while Stopping during the ramp-down.
        /// </summary>
        [JsonIgnore]
        public bool IsNotStopped => IsEnabled || IsRunning;


        private bool goInIdleMode;
        [JsonIgnore]
        public bool GoInIdleMode
        {
            get => goInIdleMode; set
            {
                if (goInIdleMode == value)
                {
                    return;
                }

                goInIdleMode = value;
                RaisePropertyChanged(nameof(GoInIdleMode));
            }
        }

        /// <summary>
        /// Every state except Disabled, NotFound and NotConfigured counts as running, including
        /// Failure, Stopping, Cooldown and EStop.
        /// </summary>
        [JsonIgnore]
        public bool IsRunning => DeviceState != MotionDeviceState.Disabled && DeviceState != MotionDeviceState.NotFound && DeviceState != MotionDeviceState.NotConfigured;

        private bool isSuspended;
        /// <summary>
        /// While true, GetMotionState replaces the state with an empty "Suspended" one and Update
        /// sends empty input data to the geometry.
        /// </summary>
        [JsonIgnore]
        public bool IsSuspended
        {
            get => isSuspended; set
            {
                if (isSuspended == value)
                {
                    return;
                }

                isSuspended = value;
                RaisePropertyChanged(nameof(IsSuspended));
            }
        }

        private bool calibrateSensor;
        [JsonIgnore]
        public bool CalibrateSensor
        {
            get => calibrateSensor; private set
            {
                if (calibrateSensor == value)
                {
                    return;
                }

                calibrateSensor = value;
                RaisePropertyChanged(nameof(CalibrateSensor));
            }
        }

        private bool isSafetyStopped;

        /// <summary>
        /// Derived by UpdateDeviceState: true only while the device is running and the output
        /// reports a safety stop.
        /// </summary>
        [JsonIgnore]
        public bool IsSafetyStopped
        {
            get => isSafetyStopped; private set
            {
                if (isSafetyStopped == value)
                {
                    return;
                }

                isSafetyStopped = value;
                RaisePropertyChanged(nameof(IsSafetyStopped));
            }
        }

        /// <summary>
        /// Suspension is only accepted while the device is enabled or still running; clearing it is
        /// accepted in any state. For example, on a Disabled device with IsEnabled false,
        /// SetIsSuspended(true) leaves IsSuspended false.
        /// </summary>
        public void SetIsSuspended(bool suspended)
        {
            if (suspended)
            {
                this.IsSuspended = suspended && this.IsNotStopped;
            }
            else
            {
                this.IsSuspended = suspended;
            }
        }

        private BeltAxisBase beltAxis;
        [JsonIgnore]
        public BeltAxisBase BeltAxis
        {
            get => beltAxis; private set
            {
                if (Equals(beltAxis, value))
                {
                    return;
                }

                beltAxis = value;
                RaisePropertyChanged(nameof(BeltAxis));
            }
        }

        private IMotionGeometryItem tractionLossAxis;
        [JsonIgnore]
        public IMotionGeometryItem TractionLossAxis
        {
            get => tractionLossAxis; private set
            {
                if (Equals(tractionLossAxis, value))
                {
                    return;
                }

                tractionLossAxis = value;
                RaisePropertyChanged(nameof(TractionLossAxis));
            }
        }

        private SwayAxis swayAxis;
        public SwayAxis SwayAxis
        {
            get => swayAxis; private set
            {
                if (Equals(swayAxis, value))
                {
                    return;
                }

                swayAxis = value;
                RaisePropertyChanged(nameof(SwayAxis));
            }
        }
        private SurgeAxis surgeAxis;
        public SurgeAxis SurgeAxis
        {
            get => surgeAxis; private set
            {
                if (Equals(surgeAxis, value))
                {
                    return;
                }

                surgeAxis = value;
                RaisePropertyChanged(nameof(SurgeAxis));
            }
        }

        private PitchAxis pitchAxis;
        public PitchAxis PitchAxis
        {
            get => pitchAxis; private set
            {
                if (Equals(pitchAxis, value))
                {
                    return;
                }

                pitchAxis = value;
                RaisePropertyChanged(nameof(PitchAxis));
            }
        }

        private RollAxis rollAxis;
        public RollAxis RollAxis
        {
            get => rollAxis; private set
            {
                if (Equals(rollAxis, value))
                {
                    return;
                }

                rollAxis = value;
                RaisePropertyChanged(nameof(RollAxis));
            }
        }

        private bool hasTractionLoss;
        [JsonIgnore]
        public bool HasTractionLoss
        {
            get => hasTractionLoss; private set
            {
                if (hasTractionLoss == value)
                {
                    return;
                }

                hasTractionLoss = value;
                RaisePropertyChanged(nameof(HasTractionLoss));
            }
        }

        private bool hasMainAndHaptics;
        [JsonIgnore]
        public bool HasMainAndHaptics
        {
            get => hasMainAndHaptics; private set
            {
                if (hasMainAndHaptics == value)
                {
                    return;
                }

                hasMainAndHaptics = value;
                RaisePropertyChanged(nameof(HasMainAndHaptics));
            }
        }

        private bool hasPrimaryAndSecondary;
        [JsonIgnore]
        public bool HasPrimaryAndSecondary
        {
            get => hasPrimaryAndSecondary; private set
            {
                if (hasPrimaryAndSecondary == value)
                {
                    return;
                }

                hasPrimaryAndSecondary = value;
                RaisePropertyChanged(nameof(HasPrimaryAndSecondary));
            }
        }



        private bool hasWind;

        /// <summary>
        /// Set by InitOwners when the primary geometry has a WindAxisBase. It decides whether
        /// DataUpdate forwards game data to the wind adapter and whether ramps and idle keep the
        /// current wind output.
        /// </summary>
        public bool HasWind
        {
            get => hasWind; private set
            {
                if (hasWind == value)
                {
                    return;
                }

                hasWind = value;
                RaisePropertyChanged(nameof(HasWind));
            }
        }

        [JsonIgnore]
        public bool IsValid => Geometry != null && Output != null;
        private ControllersAggregatorOutput output;
        /// <summary>
        /// Stored under the JSON name "OutputEx". The setter runs InitOwners, which points the
        /// aggregator's MotionDevice back at this device.
        /// </summary>
        [JsonProperty("OutputEx")]
        public ControllersAggregatorOutput Output
        {
            get => output;
            set
            {
                if (Equals(output, value))
                {
                    return;
                }

                output = value;
                RaisePropertyChanged(nameof(IsValid));
                InitOwners();
                RaisePropertyChanged(nameof(Output));
            }
        }

        private bool enableMotionCompensation;
        /// <summary>
        /// Passed to Allocate on each compensation handler every active Update frame; when the
        /// device is inactive, Update allocates them with false whatever this value is.
        /// </summary>
        public bool EnableMotionCompensation
        {
            get => enableMotionCompensation; set
            {
                if (enableMotionCompensation == value)
                {
                    return;
                }

                enableMotionCompensation = value;
                RaisePropertyChanged(nameof(EnableMotionCompensation));
            }
        }
        #region Hop In
        private GroupedMotionState hopInPose;
        /// <summary>
        /// Built once in the constructor and never reassigned.
        /// </summary>
        [JsonIgnore]
        private readonly IMotionCompensation[] MotionCompensations;

        /// <summary>
        /// Clearing the pose also ends an active hop-in through OnHopInPoseChanged, since there
        /// would be nothing left to hold.
        /// </summary>
        public GroupedMotionState HopInPose
        {
            get => hopInPose; set
            {
                if (Equals(hopInPose, value))
                {
                    return;
                }

                hopInPose = value;
                RaisePropertyChanged(nameof(HopInAvailable));
                OnHopInPoseChanged();
                RaisePropertyChanged(nameof(HopInPose));
            }
        }

        /// <summary>
        /// HopInPose raises this notification whenever it changes.
        /// </summary>
        [JsonIgnore]
        public bool HopInAvailable => HopInPose != null;

        private bool hopInActive;
        [JsonIgnore]
        public bool HopInActive
        {
            get => hopInActive; private set
            {
                if (hopInActive == value)
                {
                    return;
                }

                hopInActive = value;
                RaisePropertyChanged(nameof(HopInActive));
            }
        }

        /// <summary>
        /// Only the null case matters: a replaced pose keeps hop-in active, and GetMotionState
        /// picks up the new pose on the next frame.
        /// </summary>
        private void OnHopInPoseChanged()
        {
            if (HopInPose == null)
            {
                DeactivateHopIn();
            }
        }

        /// <summary>
        /// Takes the current manual primary and secondary states as the hop-in pose, built through
        /// the MotionState constructor and labelled "HopIn".
        /// </summary>
        public void SaveHopInPose()
        {
            HopInPose = new GroupedMotionState("HopIn")
            {
                PrimaryState = new MotionState(SimulatedMotionStateAggregator.PrimarySimulatedMotionState),
                SecondaryState = new MotionState(SimulatedMotionStateAggregator.SecondarySimulatedMotionState)
            };
        }

        /// <summary>
        /// Returns false without a saved pose or when the simulated aggregator does not use smooth
        /// transitions. Otherwise it puts the pose into both simulated states with CopyFrom and
        /// returns true.
        /// </summary>
        public bool LoadHopInPoseIntoManualControl()
        {
            if (!this.HopInAvailable || !this.SimulatedMotionStateAggregator.UseSmoothTransitions)
            {
                return false;
            }

            this.SimulatedMotionStateAggregator.PrimarySimulatedMotionState.CopyFrom(this.HopInPose.PrimaryState);
            this.SimulatedMotionStateAggregator.SecondarySimulatedMotionState.CopyFrom(this.HopInPose.SecondaryState);
            return true;
        }

        public void DeleteHopInPose()
        {
            HopInPose = null;
        }

        /// <summary>
        /// Requires motion to be enabled and a saved pose. The three other state sources are turned
        /// off because GetMotionState would otherwise mix them in; QuickMotionTest in particular is
        /// applied after hop-in and would override it.
        /// </summary>
        public bool ActivateHopIn()
        {
            if (!IsEnabled || !HopInAvailable)
            {
                return false;
            }

            QuickMotionTest.Disable();
            RemoteSimulatedMotionStateAggregator.Disable();
            SimulatedMotionStateAggregator.Disable();
            HopInActive = true;
            return true;
        }

        public void DeactivateHopIn()
        {
            if (HopInActive)
            {
                HopInActive = false;
            }
        }

        /// <summary>
        /// Returns the new active state: false both when hop-in was just turned off and when
        /// ActivateHopIn refused.
        /// </summary>
        public bool ToggleHopIn()
        {
            if (HopInActive)
            {
                DeactivateHopIn();
                return false;
            }

            return ActivateHopIn();
        }
        #endregion
        private double transitionPosition;
        [JsonIgnore]
        public double TransitionPosition
        {
            get => transitionPosition; private set
            {
                if (transitionPosition == value)
                {
                    return;
                }

                transitionPosition = value;
                RaisePropertyChanged(nameof(TransitionPosition));
            }
        }

        internal IMotionInputData LastMotionData => EffectsProcessor.LastMotionData;

        /// <summary>
        /// While set, Update passes each frame's TimeData to this callback and does no motion
        /// processing; setting or clearing it re-notifies IsBusy and CanSwitch.
        /// </summary>
        private Action<ITimeData> identificationCallback;
        [JsonIgnore]
        public Action<ITimeData> IdentificationCallback
        {
            get => identificationCallback; set
            {
                if (Equals(identificationCallback, value))
                {
                    return;
                }

                identificationCallback = value;
                RaisePropertyChanged(nameof(IsBusy));
                RaisePropertyChanged(nameof(CanSwitch));
                RaisePropertyChanged(nameof(IdentificationCallback));
            }
        }


        private bool forceSuspend;
        [JsonIgnore]
        public bool ForceSuspend
        {
            get => forceSuspend; set
            {
                if (forceSuspend == value)
                {
                    return;
                }

                forceSuspend = value;
                RaisePropertyChanged(nameof(IsBusy));
                RaisePropertyChanged(nameof(CanSwitch));
                RaisePropertyChanged(nameof(ForceSuspend));
            }
        }
        [JsonIgnore]
        public bool IsBusy => ForceSuspend || IdentificationCallback != null || StartStopInProgress;

        [JsonIgnore]
        public string MotionDisableButtonText => EnableDryRunMode ? "Stop dry run" : "Disable motion";

        [JsonIgnore]
        public string MotionEnableButtonText => EnableDryRunMode ? "Start dry run" : "Enable motion";

        /// <summary>
        /// Switching is allowed only when nothing holds the device and motion is disabled.
        /// </summary>
        [JsonIgnore]
        public bool CanSwitch => !ForceSuspend && IdentificationCallback == null && !StartStopInProgress && !IsEnabled;
        private bool startStopInProgress;
        [JsonIgnore]
        public bool StartStopInProgress
        {
            get => startStopInProgress; private set
            {
                if (startStopInProgress == value)
                {
                    return;
                }

                startStopInProgress = value;
                RaisePropertyChanged(nameof(IsBusy));
                RaisePropertyChanged(nameof(CanSwitch));
                RaisePropertyChanged(nameof(StartStopInProgress));
            }
        }

        /// <summary>
        /// TryReconfigureHardwarePresets answers first for preset-configured platforms: true means
        /// presets were reapplied and false means cancelled. Only null goes on to the geometry
        /// picker.
        /// </summary>
        public async Task<bool> ConfigureGeometry(FrameworkElement dialogOwner)
        {
            var replacedExisting = await this.TryReconfigureHardwarePresets(dialogOwner, confirmReplacement: true);
            if (replacedExisting.HasValue)
            {
                return replacedExisting.Value;
            }

            var picker = new GeometryPicker();
            picker.SetCurrentGeometry(GetGeometry(MotionTarget.Primary), GetGeometry(MotionTarget.Secondary));
            ICompositeGeometry newGeometry = null;

            if (await picker.Show(dialogOwner) != DialogResult.OK)
            {
                return false;
            }

            // The 3D view is closed before the geometry is replaced.
            this.MotionDeviceViewsManager.Close3DView();
            // Choosing presets replaces both the geometry and the controllers, so the user
            // confirms first; a "No" returns false with nothing changed.
            if (picker.AccessoriesModel.SelectedPresets.Count > 0)
            {
                var replaceResult = await SHMessageBox.Show("You have selected one or more presets.\r\n\r\nBoth the geometry and controller settings will be replaced.\r\n\r\nAre you sure you want to continue?", "Presets", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (replaceResult == DialogResult.Yes)
                {
                    await LoadPresets(picker.AccessoriesModel.SelectedPresets, dialogOwner);
                    return true;
                }

                return false;
            }

            // Passing true lets the new geometry take on the stored settings of earlier geometries
            // and axes of the same type.
            newGeometry = CreateGeometry(picker, true);

            var newSecondaryGeometry = CreateSecondaryGeometry(picker, true);

            SetGeometry(MotionTarget.Primary, newGeometry);
            SetGeometry(MotionTarget.Secondary, newSecondaryGeometry);

            // The existing controllers are kept; only controllers forced by the new geometry items
            // are added, and stale automatic ones are removed. The controllers just added are then
            // reviewed.
            var newOutputs = EnsureAutomaticOutputs(newGeometry, Output, dialogOwner);

            var review = new ReviewAggregator();
            review.Add(GetGeometry(MotionTarget.Primary), false);
            review.Add(GetGeometry(MotionTarget.Secondary), true);

            review.AddOutputs(newOutputs);
            await review.ReviewSettings(dialogOwner);

            // A manual configuration no longer matches any preset, which also hides template
            // suggestions.
            this.IsConfiguredFromHardwarePresets = false;
            this.RefreshManufacturerProfileSuggestion();

            await ShowSuccessMessage();
            return true;
        }

        /// <summary>
        /// For each sub-geometry that declares a forced output type, creates that controller when
        /// the aggregator has none of that type. It loads defaults and records the geometry item's
        /// type name in AutomaticOrigin, and only the controllers created here are returned.
        /// </summary>
        private List<IMotionOutput> EnsureAutomaticOutputs(IMotionGeometry newGeometry, ControllersAggregatorOutput targetOutput, FrameworkElement dialogOwner)
        {
            var all = newGeometry.GetAllSubGeometries();
            var autoOutputs = new List<IMotionOutput>();
            var forcedTypes = new List<Type>();
            var sourceTypes = new List<Type>();
            foreach (var geometryItem in all)
            {
                var forcedType = geometryItem.GetForcedOutputType();
                if (forcedType == null)
                {
                    continue;
                }

                forcedTypes.Add(forcedType);
                sourceTypes.Add(geometryItem.GetType());

                // The instance is created only when the forced type implements IMotionOutput;
                // otherwise the item is skipped.
                if (!targetOutput.HasControllerType(forcedType) && Activator.CreateInstance(forcedType) is IMotionOutput newOutput)
                {
                    targetOutput.AddController(newOutput);
                    newOutput.LoadDefaultSettings();
                    newOutput.AutomaticOrigin = geometryItem.GetType().Name;
                    autoOutputs.Add(newOutput);
                }
            }

            // Iterates a ToList snapshot because entries are removed from the collection inside
            // the loop. Controllers without AutomaticOrigin are never touched here; those with one
            // are removed when no current geometry item has that type name. For example, dropping
            // the only item of type X removes the controller whose AutomaticOrigin is "X".
            foreach (var output in targetOutput.AggregatedOutputs.ToList())
            {
                if (output.Output.AutomaticOrigin != null && !sourceTypes.Any(i => i.Name == output.Output.AutomaticOrigin))
                {
                    targetOutput.AggregatedOutputs.Remove(output);
                }
            }

            return autoOutputs;
        }

        /// <summary>
        /// Motion is disabled before anything changes. Unlike ConfigureGeometry, this path also
        /// chooses the controllers and replaces Output entirely, applies selected presets without a
        /// confirmation, and builds geometries with settings reuse turned off.
        /// </summary>
        public async Task<bool> ConfigureKinds(FrameworkElement dialogOwner)
        {
            await this.Disable(dialogOwner);
            var replacedExisting = await this.TryReconfigureHardwarePresets(dialogOwner, confirmReplacement: false);
            if (replacedExisting.HasValue)
            {
                return replacedExisting.Value;
            }

            var outputPicker = new OutputPicker() { AllowMultipleControllers = true };
            outputPicker.SetCurrentOutput(this.Output);

            var picker = new GeometryPicker();
            picker.SetCurrentGeometry(GetGeometry(MotionTarget.Primary), GetGeometry(MotionTarget.Secondary));
            ICompositeGeometry geometry = null;

            if (await picker.Show(dialogOwner) != DialogResult.OK)
            {
                return false;
            }

            if (picker.AccessoriesModel.SelectedPresets.Count > 0)
            {
                await LoadPresets(picker.AccessoriesModel.SelectedPresets, dialogOwner);
                return true;
            }

            geometry = CreateGeometry(picker, false);
            // The controller dialog is shown only when the base geometry or an extra axis needs a
            // controller; cancelling it returns false with nothing changed.
            if (geometry.BaseGeometry.RequiresController() || geometry.ExtraAxis.Any(i => i.RequiresController()))
            {
                if (await outputPicker.OpenDialog(dialogOwner) != DialogResult.OK)
                {
                    return false;
                }
            }

            geometry = CreateGeometry(picker, false);
            var secondaryGeometry = CreateSecondaryGeometry(picker, false);
            // Builds a new aggregator from the picker's selection; EnsureAutomaticOutputs then
            // adds forced controllers to it before it becomes Output.
            var output = CreateOutput(outputPicker, geometry);
            output?.ResetSetupWarnings();

            EnsureAutomaticOutputs(geometry, output, dialogOwner);

            // Output is assigned before the geometries, so the InitOwners runs triggered by
            // SetGeometry already see the new controllers.
            this.Output = output;
            SetGeometry(MotionTarget.Primary, geometry);
            SetGeometry(MotionTarget.Secondary, secondaryGeometry);

            var review = new ReviewAggregator();
            review.Add(geometry, false);
            review.Add(secondaryGeometry, true);
            review.AddOutputs(output);
            await review.ReviewSettings(dialogOwner);

            this.IsConfiguredFromHardwarePresets = false;
            this.RefreshManufacturerProfileSuggestion();

            await ShowSuccessMessage();
            return true;
        }

        /// <summary>
        /// Three outcomes: null lets the caller continue with the manual pickers, false means
        /// cancelled, and true means presets were applied. Null is returned when the platform is
        /// not preset-configured, when its list is empty, or when any recorded preset name is no
        /// longer offered by the provider.
        /// </summary>
        private async Task<bool?> TryReconfigureHardwarePresets(FrameworkElement dialogOwner, bool confirmReplacement)
        {
            if (!this.IsConfiguredFromHardwarePresets || this.LastAppliedHardwarePresets == null || this.LastAppliedHardwarePresets.Count == 0)
            {
                return null;
            }

            var availablePresets = MotionHardwarePresetsProvider.GetPresets();
            var applied = this.LastAppliedHardwarePresets.Select(appliedPreset => availablePresets.FirstOrDefault(candidate =>
                    string.Equals(candidate.PresetName, appliedPreset.PresetName, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            if (applied.Any(preset => preset == null))
            {
                return null;
            }

            var picker = new PresetPicker { Presets = new ObservableCollection<MotionHardwarePreset>(availablePresets) };
            picker.SetSelectedPresets(applied);
            // On cancel, the picker's ConfigureManually choice turns the result into null so the
            // manual pickers open; a plain cancel gives false.
            if (await picker.ShowDialogWindowAsync(dialogOwner) != DialogResult.OK)
            {
                return picker.ConfigureManually ? null : false;
            }

            // Only ConfigureGeometry asks for confirmation; ConfigureKinds has already disabled
            // motion and passes false.
            if (confirmReplacement
                && await SHMessageBox.Show("You have selected one or more presets.\r\n\r\nBoth the geometry and controller settings will be replaced.\r\n\r\nAre you sure you want to continue?", "Presets", MessageBoxButton.YesNo, MessageBoxImage.Question) != DialogResult.Yes)
            {
                return false;
            }

            this.MotionDeviceViewsManager.Close3DView();
            await LoadPresets(picker.SelectedPresets, dialogOwner);
            return true;
        }

        /// <summary>
        /// Throws InvalidOperationException when the layout rejects the combination. Each preset's
        /// settings are loaded once and kept with their index, because the layout decides by index
        /// which presets move to the secondary target.
        /// </summary>
        private async Task LoadPresets(IEnumerable<MotionHardwarePreset> selectedPresets, FrameworkElement dialogOwner)
        {
            var selected = selectedPresets.ToList();
            if (!MotionHardwarePresetCombinationLayout.TryCreate(selected, out var layout))
            {
                throw new InvalidOperationException("The selected motion presets are not compatible.");
            }

            var loaded = selected
                .Select((preset, index) => (Index: index, Preset: preset, Settings: preset.GetSettings()))
                .ToList();

            // Every geometry item is tagged with its preset's name; the legacy migration and
            // StorePastSettings later read this PresetSource.
            foreach (var entry in loaded)
            {
                foreach (var geometryItem in entry.Settings.Geometry.GetAllSubGeometries())
                {
                    geometryItem.SettingsBase.PresetSource = entry.Preset.PresetName;
                }

                foreach (var geometryItem in entry.Settings.SecondaryGeometry?.GetAllSubGeometries() ?? Enumerable.Empty<IMotionGeometryItem>())
                {
                    geometryItem.SettingsBase.PresetSource = entry.Preset.PresetName;
                }
            }

            // Primary gets the geometries of presets that stay on the primary target. Secondary
            // gets every preset's own secondary geometry plus the primary geometries of moved
            // presets. For example, with two presets where index 1 is moved, primary comes from
            // preset 0 and secondary from preset 0's secondary, preset 1's secondary and preset
            // 1's primary, with nulls dropped.
            var newGeometry = CombinePresetGeometries(loaded
                .Where(item => !layout.IsMovedToSecondary(item.Index))
                .Select(item => item.Settings.Geometry));
            var newSecondaryGeometry = CombinePresetGeometries(loaded
                .Select(item => item.Settings.SecondaryGeometry)
                .Concat(loaded
                    .Where(item => layout.IsMovedToSecondary(item.Index))
                    .Select(item => item.Settings.Geometry)));

            SetGeometry(MotionTarget.Primary, newGeometry);
            SetGeometry(MotionTarget.Secondary, newSecondaryGeometry);

            var newOutput = new ControllersAggregatorOutput();
            foreach (var entry in loaded)
            {
                var presetOutput = entry.Settings.Output.ToAggregated();
                // A snapshot is taken because each controller is removed from the preset
                // aggregator inside the loop.
                foreach (var output in presetOutput.AggregatedOutputs.ToList())
                {
                    bool movedToSecondary = layout.IsMovedToSecondary(entry.Index);
                    // Controllers of a moved preset have every actuator role retargeted to the
                    // secondary platform.
                    if (movedToSecondary && output.Output.SettingsBase is IActuatorOrderingSettings actuatorOrdering)
                    {
                        foreach (var role in actuatorOrdering.ActuatorOrderingSettings.CurrentRoles)
                        {
                            role.MotionTarget = MotionTarget.Secondary;
                        }
                    }

                    // Each controller gets a new id through ResetId, and its PresetSource records
                    // the preset's source file rather than the preset name.
                    output.Output.ResetId();
                    output.Output.SettingsBase.PresetSource = entry.Preset.SourceFile;
                    // Placeholders in the name pattern take the preset's values; for example
                    // "{Brand} {Name}" with Brand "B" and Name "N" gives "B N".
                    if (!string.IsNullOrEmpty(output.Output.CustomNamePattern))
                    {
                        output.Output.CustomName = output.Output.CustomNamePattern
                            .Replace("{Brand}", entry.Preset.Brand)
                            .Replace("{Name}", entry.Preset.Name);
                    }

                    // For moved presets this replaces any name set from the pattern with the
                    // display name plus " (Secondary)".
                    if (movedToSecondary)
                    {
                        output.Output.CustomName = $"{output.Output.DisplayName} (Secondary)";
                    }

                    // Each controller is detached from the preset's aggregator before being added,
                    // so it ends up in the new aggregator only.
                    presetOutput.AggregatedOutputs.Remove(output);
                    newOutput.AggregatedOutputs.Add(output);
                }
            }

            this.Output = newOutput;
            var review = new ReviewAggregator();
            review.Add(GetGeometry(MotionTarget.Primary), false);
            review.Add(GetGeometry(MotionTarget.Secondary), true);
            foreach (var op in this.Output.AggregatedOutputs)
            {
                review.Add(op.Output);
            }

            // The review runs after Output is replaced and before the presets are recorded, so
            // cancelling the review still leaves the new configuration in place.
            await review.ReviewSettings(dialogOwner);

            // Records each preset with its layout decision and icon; the new list replaces the old
            // one, and its setter notifies the dependent properties.
            this.LastAppliedHardwarePresets = loaded.Select(entry => new AppliedMotionHardwarePreset
            {
                PresetName = entry.Preset.PresetName,
                Brand = entry.Preset.Brand,
                Name = entry.Preset.Name,
                UsePrimaryGeometryAsSecondary = layout.IsMovedToSecondary(entry.Index),
                Icon = entry.Preset.Icon
            }).ToList();
            this.appliedHardwarePresetIconsResolved = true;
            this.IsConfiguredFromHardwarePresets = true;
            RaisePropertyChanged(nameof(AppliedHardwarePresetSummary));
            this.RefreshManufacturerProfileSuggestion();

            // The template offer comes last, once geometry, controllers and tracking are settled.
            await OfferSuggestedProfile(loaded.Select(entry => entry.Preset), dialogOwner);
        }

        [JsonIgnore]
        public bool HasProfileTemplates => this.GetCurrentProfileTemplatePresets().Any();

        [JsonIgnore]
        public bool ShouldShowManufacturerProfileSuggestion
        {
            // Hidden for families the user dismissed. Otherwise shown when templates exist for the
            // current family and no existing profile was created from any of them. For example,
            // with Flight dismissed and Racing current, only the Racing templates are checked.
            get
            {
                if (this.DismissedManufacturerProfileSuggestions?.Contains(this.CurrentGameFamily) == true)
                {
                    return false;
                }

                var presets = this.GetCurrentProfileTemplatePresets();
                var templateIds = GetProfileTemplateIds(presets);
                return templateIds.Count > 0 && !HasProfileCreatedFrom(templateIds);
            }
        }

        [JsonIgnore]
        public string ManufacturerProfileSuggestionText => $"Your platform manufacturer provides {CurrentGameFamily} profiles. Use one as a starting point for a new profile.";

        /// <summary>
        /// Returns a result with ApplyDefaultSettings when there are no templates or the user picks
        /// the default choice. It returns null when the picker is cancelled, and otherwise returns
        /// a clone of the chosen template.
        /// </summary>
        public async Task<ProfileCreationResult<MotionEffectsProfile>> CreateProfile(FrameworkElement owner)
        {
            var presets = this.GetCurrentProfileTemplatePresets();
            if (!presets.Any())
            {
                // Preserve the established blank-profile behavior when the platform has no manufacturer templates.
                return new ProfileCreationResult<MotionEffectsProfile> { ApplyDefaultSettings = true };
            }

            var picker = new MotionProfileTemplatePicker(presets, this.CurrentGameFamily, allowSimHubDefaults: true, postConfiguration: false);
            if (await picker.ShowDialogWindowAsync(owner) != DialogResult.OK)
            {
                return null;
            }

            if (picker.SelectedChoice.IsSimHubDefault)
            {
                return new ProfileCreationResult<MotionEffectsProfile> { ApplyDefaultSettings = true };
            }

            return new ProfileCreationResult<MotionEffectsProfile>
            {
                Profile = this.CloneProfileTemplate(picker.SelectedChoice.Template)
            };
        }

        /// <summary>
        /// Unlike CreateProfile there is no default choice, and a properties dialog comes before
        /// the profile is added; cancelling at any step adds nothing.
        /// </summary>
        public async Task CreateManufacturerProfile(FrameworkElement owner)
        {
            var presets = this.GetCurrentProfileTemplatePresets();
            if (!presets.Any())
            {
                return;
            }

            var picker = new MotionProfileTemplatePicker(presets, this.CurrentGameFamily, allowSimHubDefaults: false, postConfiguration: false);
            if (await picker.ShowDialogWindowAsync(owner) != DialogResult.OK || picker.SelectedChoice?.Template == null)
            {
                return;
            }

            var profile = this.CloneProfileTemplate(picker.SelectedChoice.Template);

            var properties = new ProfileProperties(profile);
            if (await properties.ShowPropertiesWindow(owner) != DialogResult.OK)
            {
                return;
            }

            this.AddProfile(profile);
            this.CurrentProfile = profile;
            this.RefreshManufacturerProfileSuggestion();
        }

        /// <summary>
        /// The set may be null after loading, so it is created on demand. Because the set is
        /// changed in place and its setter does not run, the banner is refreshed explicitly.
        /// </summary>
        public void DismissManufacturerProfileSuggestion()
        {
            this.DismissedManufacturerProfileSuggestions ??= new HashSet<GameFamily>();
            this.DismissedManufacturerProfileSuggestions.Add(this.CurrentGameFamily);
            this.RefreshManufacturerProfileSuggestion();
        }

        /// <summary>
        /// Maps the applied preset names to the provider's presets by case-insensitive name and
        /// keeps those with a template for the current family. It then initializes those templates
        /// and filters again. For example, a preset whose only Racing template fails TryInitialize
        /// loses that template and drops out.
        /// </summary>
        private List<MotionHardwarePreset> GetCurrentProfileTemplatePresets()
        {
            if (!this.IsConfiguredFromHardwarePresets || this.LastAppliedHardwarePresets == null)
            {
                return new List<MotionHardwarePreset>();
            }

            var availablePresets = MotionHardwarePresetsProvider.GetPresets();
            var presets = this.LastAppliedHardwarePresets
                .Select(applied => availablePresets.FirstOrDefault(preset =>
                    string.Equals(preset.PresetName, applied.PresetName, StringComparison.OrdinalIgnoreCase)))
                .Where(preset => preset?.ProfileTemplates?.Any(this.IsProfileTemplateForCurrentGameFamily) == true)
                .ToList();

            this.InitializeProfileTemplates(presets);
            return presets.Where(preset => preset.ProfileTemplates.Any(this.IsProfileTemplateForCurrentGameFamily)).ToList();
        }

        /// <summary>
        /// Runs after LoadPresets. It does nothing when no eligible template exists or a profile
        /// already came from one, and otherwise adds the chosen clone and makes it current without
        /// a properties dialog.
        /// </summary>
        private async Task OfferSuggestedProfile(IEnumerable<MotionHardwarePreset> presets, FrameworkElement owner)
        {
            var presetList = presets.ToList();
            this.InitializeProfileTemplates(presetList);
            var eligiblePresets = presetList
                .Where(preset => preset.ProfileTemplates.Any(this.IsProfileTemplateForCurrentGameFamily))
                .ToList();

            IReadOnlyCollection<Guid> expectedTemplateIds = GetProfileTemplateIds(eligiblePresets);
            if (expectedTemplateIds.Count == 0 || HasProfileCreatedFrom(expectedTemplateIds))
            {
                return;
            }

            var picker = new MotionProfileTemplatePicker(eligiblePresets, this.CurrentGameFamily, allowSimHubDefaults: false, postConfiguration: true);
            if (await picker.ShowDialogWindowAsync(owner) != DialogResult.OK || picker.SelectedChoice?.Template == null)
            {
                return;
            }

            var profile = this.CloneProfileTemplate(picker.SelectedChoice.Template);
            this.AddProfile(profile);
            this.CurrentProfile = profile;
        }

        /// <summary>
        /// Collects the ids of every current-family template across the given presets; the HashSet
        /// removes duplicates.
        /// </summary>
        private HashSet<Guid> GetProfileTemplateIds(IEnumerable<MotionHardwarePreset> presets)
            => new HashSet<Guid>(presets.SelectMany(preset => preset.ProfileTemplates)
                .Where(this.IsProfileTemplateForCurrentGameFamily)
                .Select(template => template.TemplateId));

        /// <summary>
        /// A profile with null TemplateSources counts as not created from a template.
        /// </summary>
        private bool HasProfileCreatedFrom(IReadOnlyCollection<Guid> templateIds)
            => this.AvailableProfiles.Any(profile => profile.TemplateSources?.Any(source => templateIds.Contains(source.TemplateId)) == true);

        private void RefreshManufacturerProfileSuggestion()
        {
            RaisePropertyChanged(nameof(ShouldShowManufacturerProfileSuggestion));
            RaisePropertyChanged(nameof(ManufacturerProfileSuggestionText));
        }

        /// <summary>
        /// An exact family match, so a template for GameFamily.Unknown only matches when the
        /// current family is also Unknown.
        /// </summary>
        private bool IsProfileTemplateForCurrentGameFamily(MotionProfileTemplate template)
            => template.Profile.TargetGameFamily == this.CurrentGameFamily;

        /// <summary>
        /// Templates for the current family that fail TryInitialize are removed from the preset's
        /// own list, so later calls on the same preset object no longer see them.
        /// </summary>
        private void InitializeProfileTemplates(IEnumerable<MotionHardwarePreset> presets)
        {
            foreach (var preset in presets)
            {
                preset.ProfileTemplates.RemoveAll(template =>
                    this.IsProfileTemplateForCurrentGameFamily(template) && !template.TryInitialize(this));
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when initialization fails. The clone is attached to
        /// this device and records its template id, version and source preset, which
        /// HasProfileCreatedFrom later checks.
        /// </summary>
        private MotionEffectsProfile CloneProfileTemplate(MotionProfileTemplate template)
        {
            if (!template.TryInitialize(this))
            {
                throw new InvalidOperationException($"Motion profile template {template.TemplateId:D} could not be initialized.");
            }

            var profile = template.Profile.Clone();
            profile.Settings = this;
            profile.TemplateSources = new List<MotionProfileTemplateSource>
            {
                new MotionProfileTemplateSource
                {
                    TemplateId = template.TemplateId,
                    Version = template.Version,
                    SourcePreset = template.SourcePreset
                }
            };
            return profile;
        }

        /// <summary>
        /// Nulls are dropped, and an empty input gives null. The first geometry with a real base
        /// becomes the result, or the first one when all are NullGeometry. If that result is not
        /// generic, the others' extra axes are not carried over. Otherwise every other geometry's
        /// extra axes are appended to its Axis list in place.
        /// </summary>
        private static ICompositeGeometry CombinePresetGeometries(IEnumerable<ICompositeGeometry> geometries)
        {
            var entries = geometries.Where(geometry => geometry != null).ToList();
            if (entries.Count == 0)
            {
                return null;
            }

            // For example, given a NullGeometry with a wind axis followed by a platform geometry
            // with a belt axis, the platform geometry is chosen, keeps its belt axis and gains the
            // wind axis.
            var combinedGeometry = entries.FirstOrDefault(geometry => geometry.BaseGeometry is not NullGeometry) ?? entries[0];
            if (combinedGeometry is not IGenericCompositeGeometry combinedGeneric)
            {
                return combinedGeometry;
            }

            foreach (var extraAxis in entries.Where(geometry => !ReferenceEquals(geometry, combinedGeometry))
                .SelectMany(geometry => geometry.ExtraAxis))
            {
                combinedGeneric.Axis.Add(extraAxis);
            }

            return combinedGeometry;
        }

        /// <summary>
        /// Takes either all selected controllers or the single selection. A lone factory-import
        /// controller gets its default mapping for the new geometry's output axes, and every
        /// controller gets a new OutputId before joining the aggregator.
        /// </summary>
        private ControllersAggregatorOutput CreateOutput(OutputPicker outputPicker, ICompositeGeometry newGeometry)
        {
            IList<IMotionOutput> newOutputs = new List<IMotionOutput>();
            if (outputPicker.UseMultipleControllers)
            {
                newOutputs.AddAll(outputPicker.SelectedOutputs);
            }
            else if (outputPicker.SelectedOutput != null)
            {
                newOutputs.Add(outputPicker.SelectedOutput);
            }

            if (newOutputs.Count == 1 && newOutputs[0].ImportType == ImportType.Factory)
            {
                newOutputs[0].TryLoadDefaultMapping(newGeometry.GetOutputAxis(), newGeometry);
            }

            var aggout = new ControllersAggregatorOutput();
            foreach (var output in newOutputs)
            {
                output.OutputId = Guid.NewGuid();
                aggout.AddController(output);
            }


            aggout.MotionDevice = this;
            return aggout;
        }

        private static async Task ShowSuccessMessage()
        {
            await SHMessageBox.Show("Configuration applied, please make sure to review the Geometry and controller settings before taking your first ride !");
        }

        /// <summary>
        /// Stores the current secondary geometry's settings first. A new two-linear-axis secondary
        /// geometry is created only for a seat mover when not only add-ons were chosen; otherwise
        /// null is returned, which removes the secondary geometry.
        /// </summary>
        private ICompositeGeometry CreateSecondaryGeometry(GeometryPicker picker, bool allowSettingsReuse)
        {
            ICompositeGeometry newGeometry = null;
            var secondaryGeometry = GetGeometry(MotionTarget.Secondary);
            StorePastSettings(allowSettingsReuse, secondaryGeometry, PastSecondaryGeometries, PastSecondaryAxis);

            if (picker.AccessoriesModel.HasSeatMover && !picker.AccessoriesModel.OnlyAddOns)
            {
                newGeometry = new GenericGeometry2Dof2Linear();
                RestorePastSettings(allowSettingsReuse, newGeometry, PastSecondaryGeometries, PastSecondaryAxis);
            }

            return newGeometry;
        }

        /// <summary>
        /// A base geometry is stored by type name only when it has no PresetSource, so preset
        /// geometries never enter the map; this happens whatever allowSettingsReuse is. Extra axes
        /// are stored only when reuse is allowed. The current objects themselves are stored.
        /// </summary>
        private static void StorePastSettings(bool allowSettingsReuse, ICompositeGeometry? currentGeometry, Dictionary<string, IMotionGeometry> pastGeometries, Dictionary<string, IMotionGeometryItem> pastAxis)
        {
            if (currentGeometry != null)
            {
                if (currentGeometry.BaseGeometry.SettingsBase.PresetSource == null)
                {
                    pastGeometries[currentGeometry.BaseGeometry.GetType().Name] = currentGeometry.BaseGeometry;
                }

                foreach (var extra in currentGeometry.ExtraAxis)
                {
                    if (allowSettingsReuse)
                    {
                        pastAxis[extra.GetType().Name + extra.VariantName] = extra;
                    }
                }
            }
        }

        /// <summary>
        /// An imported geometry is used as it is, without restoring past settings. Otherwise a
        /// NullGeometry composite is used for add-ons only, or an instance of the picked type, then
        /// given the accessory axes and the saved settings.
        /// </summary>
        private ICompositeGeometry CreateGeometry(GeometryPicker picker, bool allowSettingsReuse)
        {
            ICompositeGeometry newGeometry;
            var currentGeometry = GetGeometry(MotionTarget.Primary);
            StorePastSettings(allowSettingsReuse, currentGeometry, PastGeometries, PastAxis);

            if (picker.GeometryImportResult != null)
            {
                newGeometry = picker.GeometryImportResult;
            }
            else
            {
                if (picker.AccessoriesModel.OnlyAddOns)
                {
                    newGeometry = new GenericGeometryNull();
                }
                else
                {
                    newGeometry = (ICompositeGeometry)Activator.CreateInstance(picker.GeometryType);
                }

                if (newGeometry is IGenericCompositeGeometry genericCompositeGeometry)
                {
                    genericCompositeGeometry.Axis.AddAll(picker.AccessoriesModel.CreateAxis());
                }

                RestorePastSettings(allowSettingsReuse, newGeometry, PastGeometries, PastAxis);
            }
            // Setup warnings are reset for whichever geometry was chosen.
            newGeometry?.ResetSetupWarnings();
            return newGeometry;
        }

        /// <summary>
        /// The parameters share names with the fields, so each call works on the dictionaries
        /// passed in: the primary ones from CreateGeometry and the secondary ones from
        /// CreateSecondaryGeometry.
        /// </summary>
        private void RestorePastSettings(bool allowSettingsReuse, ICompositeGeometry newGeometry, Dictionary<string, IMotionGeometry> PastGeometries, Dictionary<string, IMotionGeometryItem> PastAxis)
        {
            switch (newGeometry)
            {
                case { } compositeGeometry:
                    {
                        // The saved entry is read before the new base geometry takes its place in
                        // the map, so the next configuration starts from this new object.
                        var savedGeometry = PastGeometries.GetValueOrDefault(compositeGeometry.BaseGeometry.GetType().Name);
                        PastGeometries[compositeGeometry.BaseGeometry.GetType().Name] = compositeGeometry.BaseGeometry;
                        if (allowSettingsReuse)
                        {
                            Fill(compositeGeometry.BaseGeometry, savedGeometry);
                        }

                        foreach (var extra in compositeGeometry.ExtraAxis)
                        {
                            // Axes are matched by type name plus VariantName, and a saved axis is
                            // copied only when one exists and reuse is allowed.
                            var saved = PastAxis.GetValueOrDefault(extra.GetType().Name + extra.VariantName);
                            if (saved != null && allowSettingsReuse)
                            {
                                Fill(extra, saved);
                            }
                        }

                        break;
                    }
                default:
                    {
                        var savedGeometry = PastGeometries.GetValueOrDefault(newGeometry.GetType().Name);
                        Fill(newGeometry, savedGeometry);
                        break;
                    }
            }
        }

        /// <summary>
        /// Refreshes effect availability against the profile about to become current rather than
        /// the outgoing one.
        /// </summary>
        protected override void OnProfileActivating(MotionEffectsProfile newProfile)
        {
            this.UpdateEffectsAvailability(newProfile);
        }

        /// <summary>
        /// Serializes the saved object to a JToken and populates the target from it through the
        /// Populate extension; a null source leaves the target unchanged.
        /// </summary>
        private void Fill(object target, object? source)
        {
            if (source != null)
            {
                JToken.FromObject(source).Populate(target);
            }
        }

        /// <summary>
        /// An unconfigured platform goes through ConfigureKinds first, and cancelling there leaves
        /// before the settings dialog. After the output settings dialog closes, the plugin settings
        /// are saved.
        /// </summary>
        public async Task ConfigurePlatform(FrameworkElement dialogOwner)
        {
            if (!IsValid)
            {
                if (!await ConfigureKinds(dialogOwner))
                {
                    return;
                }
            }

            await new OutputSettingsDialog
            {
                MotionDevice = this
            }.ShowDialogWindowAsync(dialogOwner, new SimHub.Plugins.UI.SHDialogContentBase.WindowOptions
            {
                DialogOptions = SimHub.Plugins.UI.DialogOptions.AutoLimitHeight,
                WindowStartWidth = 1540,
                WindowStartHeight = 9999,
            });
            PluginManager.Instance?.GetPlugin<MotionPlugin>()?.SaveSettings();
        }

        /// <summary>
        /// The output is initialized before the base class and the wind adapter afterwards.
        /// </summary>
        public override void Init()
        {
            Output?.Init();
            base.Init();
            WindMotionAdapter.Init(PluginManager.Instance);
        }

        /// <summary>
        /// Runs after every geometry or output change and after deserialization. It restores
        /// back-references and points the current profile's stroke overrides at the base geometry
        /// settings, or at null when those settings are not IActuatorStroke. It then refreshes the
        /// cached axes and flags.
        /// </summary>
        public void InitOwners()
        {
            if (Output != null)
            {
                Output.MotionDevice = this;
            }

            this.GeometryAggregator.SetMotionDevice(this);
            this.CurrentProfile?.UpdateCurrentPlatform(this);

            if (CurrentProfile != null)
            {
                CurrentProfile.ProfileSettings.GetActuatorStrokeLimitAndOffsetOverride(MotionTarget.Primary).Geometry = GetGeometry(MotionTarget.Primary)?.BaseGeometry?.SettingsBase as IActuatorStroke;
                CurrentProfile.ProfileSettings.GetActuatorStrokeLimitAndOffsetOverride(MotionTarget.Secondary).Geometry = GetGeometry(MotionTarget.Secondary)?.BaseGeometry?.SettingsBase as IActuatorStroke;
            }

            BeltAxis = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<BeltAxisBase>()?.FirstOrDefault();
            HasTractionLoss = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<ITractionLossAxis>()?.Any() ?? false;
            TractionLossAxis = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<ITractionLossAxis>()?.FirstOrDefault();
            SwayAxis = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<SwayAxis>()?.FirstOrDefault();
            SurgeAxis = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<SurgeAxis>()?.FirstOrDefault();
            PitchAxis = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<PitchAxis>()?.FirstOrDefault();
            RollAxis = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<RollAxis>()?.FirstOrDefault();
            HasMainAndHaptics = GetGeometry(MotionTarget.Primary)?.BaseGeometry is not NullGeometry;
            HasPrimaryAndSecondary = GetGeometry(MotionTarget.Secondary) != null;
            HasWind = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<WindAxisBase>()?.FirstOrDefault() != null;

            // Each wind channel is shown only when the first wind axis lists that channel among
            // its input motion axes; without a wind axis all three are hidden.
            WindMotionAdapter.Settings.ShowLeft = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<WindAxisBase>()?.FirstOrDefault()?.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraWindLeftPercent) ?? false;
            WindMotionAdapter.Settings.ShowCenter = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<WindAxisBase>()?.FirstOrDefault()?.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraWindCenterPercent) ?? false;
            WindMotionAdapter.Settings.ShowRight = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<WindAxisBase>()?.FirstOrDefault()?.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraWindRightPercent) ?? false;
            // Raised after the caches and flags are updated so handlers see the new values; the
            // wind adapter and 3D view are refreshed last.
            RaiseGeometryChanged();
            WindMotionAdapter.Init(PluginManager.Instance);
            this.MotionDeviceViewsManager.Update3DView();
        }

        /// <summary>
        /// Updates compensation filter visibility, fires OnGeometryChanged, then tells every
        /// profile of every game family about the new geometry and refreshes availability for the
        /// current profile.
        /// </summary>
        internal void RaiseGeometryChanged()
        {
            this.GlobalMotionCompensationFilterSettings.UpdateVisibilties(this);
            OnGeometryChanged?.Invoke(this, EventArgs.Empty);
            foreach (var family in PerFamilyProfiles)
            {
                foreach (var profile in family.Profiles)
                {
                    profile.RaiseGeometryUpdated();
                    UpdateEffectsAvailability();
                }
            }
        }

        /// <summary>
        /// Family-specific defaults are applied to the profile before the base defaults.
        /// </summary>
        public override void SetProfileDefaults(MotionEffectsProfile p)
        {
            p.SetProfileDefaults(GetCurrentGameTargetFamily());
            base.SetProfileDefaults(p);
        }

        /// <summary>
        /// Brings the profile's effects in line with the list for its game family. Missing effects
        /// are added and effects of unlisted types are removed; then all effects are initialized
        /// and sorted in list order. For example, a Flight profile loses a RumbleStripsEffect,
        /// which is listed for Racing only.
        /// </summary>
        public override void InitProfile(MotionEffectsProfile p)
        {
            List<AvailableEffect> effectTypes = GetEffectsTypes(p.TargetGameFamily);

            foreach (var effectType in effectTypes)
            {
                AddIfMissing(p, effectType, () => (IMotionEffect)Activator.CreateInstance(effectType.Type));
            }

            // Iterates a snapshot because effects are removed inside the loop.
            foreach (var effect in p.Effects.ToList())
            {
                if (!effectTypes.Any(i => i.Type == effect.GetType()))
                {
                    p.Effects.Remove(effect);
                }
            }

            foreach (var effect in p.Effects)
            {
                effect.Init();
            }

            Sort(p, effectTypes.Select(i => i.Type).ToList());
            p.CheckRevisionsUndo();
        }

        /// <summary>
        /// The master effect list; the second argument is whether a newly added effect starts
        /// enabled, and the list order is the display order used by Sort. Unknown returns every
        /// entry. Any other family keeps entries for that family or for Unknown, so Racing drops
        /// the Flight-only rate and haptics effects.
        /// </summary>
        internal static List<AvailableEffect> GetEffectsTypes(GameFamily gameFamily = GameFamily.Unknown)
        {
            return new List<AvailableEffect>()
            {
                new AvailableEffect(typeof(PitchEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(SecondaryPitchEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(PitchRateEffect), true, GameFamily.Flight),
                new AvailableEffect(typeof(SecondaryPitchRateEffect), true, GameFamily.Flight),
                new AvailableEffect(typeof(RollEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(SecondaryRollEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(RollRateEffect), true, GameFamily.Flight),
                new AvailableEffect(typeof(SecondaryRollRateEffect), true, GameFamily.Flight),
                new AvailableEffect(typeof(SurgeEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(Surge6DofsEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(SecondarySurgeEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(SwayEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(Sway6DofsEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(SecondarySwayEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(HeaveEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(SecondaryHeaveEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(Yaw6DofsEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(TractionLossEffect), false, GameFamily.Unknown),
                new AvailableEffect(typeof(TractionLoss6DofsEffect), false, GameFamily.Unknown),
                new AvailableEffect(typeof(SecondaryTractionLossEffect), false, GameFamily.Unknown),
                new AvailableEffect(typeof(SuspensionEffect), false, GameFamily.Unknown),
                new AvailableEffect(typeof(TractionLossHapticsEffect), false, GameFamily.Unknown),
                new AvailableEffect(typeof(WingsLoadHapticsEffect), false, GameFamily.Flight),
                new AvailableEffect(typeof(FlightTouchdownHapticsEffect), false, GameFamily.Flight),
                new AvailableEffect(typeof(RumbleStripsEffect), false, GameFamily.Racing),
                new AvailableEffect(typeof(EngineEffect), false, GameFamily.Unknown),
                new AvailableEffect(typeof(GearChangeEffect), false, GameFamily.Racing),
                new AvailableEffect(typeof(ABSEffect), false, GameFamily.Racing),
                new AvailableEffect(typeof(ExtraAxisHeaveEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisPitchEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisHeaveToPitchEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisPitchRateEffect), true, GameFamily.Flight),
                new AvailableEffect(typeof(ExtraAxisSurgeToPitchEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisRollEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisYawEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisRollRateEffect), true, GameFamily.Flight),
                new AvailableEffect(typeof(ExtraAxisSwayToRollEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisTractionLossToRollEffect), false, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisSwayEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisSurgeEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisSurgeSecondaryEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisTractionLossEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisTractionLossSwayEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisTractionLossYawEffect),false, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisFrontRearTractionLossEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisFrontRearTractionLossSwayEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisFrontRearTractionLossYawEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisBeltSurgeEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisBeltSwayEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisBeltSingleSwayEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(ExtraAxisBeltHeaveEffect), true, GameFamily.Unknown),
                new AvailableEffect(typeof(AudioEffect), false, GameFamily.Unknown),
                 }.Where(i => gameFamily == GameFamily.Unknown || i.TargetFamily == gameFamily || i.TargetFamily == GameFamily.Unknown).ToList();
        }

        /// <summary>
        /// Adds an effect only when none of that exact type exists, enabled according to PreEnabled
        /// and with defaults for the profile's family.
        /// </summary>
        private void AddIfMissing(MotionEffectsProfile settings, AvailableEffect t, Func<IMotionEffect> e)
        {
            if (!settings.Effects.Any(i => i.GetType() == t.Type))
            {
                var newEffect = e();
                newEffect.SettingsBase.IsEnabled = t.PreEnabled;
                newEffect.LoadDefaultSettings(settings.TargetGameFamily);
                settings.Effects.Add(newEffect);
            }
        }

        /// <summary>
        /// Does nothing when already disabled. Hop-in is ended even when an enable or disable is
        /// already in progress, and in that case the method then returns.
        /// </summary>
        public async Task Disable(FrameworkElement? ui = null)
        {
            if (!IsEnabled)
            {
                return;
            }

            this.DeactivateHopIn();
            if (StartStopInProgress)
            {
                return;
            }

            StartStopInProgress = true;
            try
            {
                var dt = DateTime.UtcNow;
                // Clearing IsEnabled makes Update ramp down and close the output. The loop polls
                // every 10 ms until the output is neither connected nor failed, giving up and
                // logging an error after 20 seconds.
                IsEnabled = false;
                while (Output.IsConnected || Output.IsFailed)
                {
                    await Task.Delay(10);
                    if ((DateTime.UtcNow - dt).TotalSeconds > 20)
                    {
                        SimHub.Motion.MotionLogging.Current.Error($"Motion : Disabling output took too long, stopping it now.");
                        break;
                    }
                }
            }
            finally
            {
                // The extra 500 ms wait runs even after a timeout, before other start and stop
                // requests are accepted again.
                await Task.Delay(500);
                StartStopInProgress = false;
            }
        }

        /// <summary>
        /// Does nothing when already enabled; the welcome layer is marked dismissed even if a start
        /// is already in progress. CurrentProfile must not be null here.
        /// </summary>
        public async Task Enable(FrameworkElement? ui = null)
        {
            if (IsEnabled)
            {
                return;
            }

            this.MotionPluginSettings.WelcomeLayerDismissed = true;

            if (StartStopInProgress)
            {
                return;
            }

            try
            {
                StartStopInProgress = true;
                Output?.ApplySettings();
                this.CurrentProfile.ApplySettings();
                if (Output != null)
                {
                    // A true result means configuration errors were found and shown, so motion
                    // stays disabled.
                    var result = await Output.CheckAndShowConfigurationErrors(ui, false, true);
                    if (result)
                    {
                        return;
                    }

                    Output?.RearmAfterFailure();

                    // With no Output, IsEnabled is not set and nothing starts. Otherwise, after
                    // re-arming and enabling, the loop polls every 10 ms until the output is
                    // connected or failed, logging an error after 20 seconds.
                    IsEnabled = true;
                    var dt = DateTime.UtcNow;
                    while (true)
                    {
                        await Task.Delay(10);
                        if (Output.IsConnected || Output.IsFailed)
                        {
                            break;
                        }

                        if ((DateTime.UtcNow - dt).TotalSeconds > 20)
                        {
                            SimHub.Motion.MotionLogging.Current.Error($"Motion : Enabling output took too long.");
                            break;
                        }
                    }
                }
            }
            finally
            {
                StartStopInProgress = false;
            }
        }

        /// <summary>
        /// Defaults to true; UpdateDeviceState plays the error sound only on the frame a failure
        /// first appears.
        /// </summary>
        public bool UseErrorSound { get => useErrorSound; set { if (useErrorSound == value) return; useErrorSound = value; RaisePropertyChanged(nameof(UseErrorSound)); } }

        /// <summary>
        /// Sets disposing, which makes Update ramp down and close the output, then blocks the
        /// calling thread, polling every 5 ms until the output reports Disconnected.
        /// </summary>
        internal void Stop()
        {
            disposing = true;
            if (Output != null)
            {
                while (Output.ConnectionState != OutputConnectionState.Disconnected)
                {
                    Thread.Sleep(5);
                }
            }
        }

        /// <summary>
        /// A game change can change effect availability and which manufacturer templates apply, so
        /// both are refreshed before the base handling.
        /// </summary>
        protected override void OnCurrentGameChanged()
        {
            this.UpdateEffectsAvailability();
            this.RefreshManufacturerProfileSuggestion();
            base.OnCurrentGameChanged();
        }

        internal void UpdateEffectsAvailability()
        {
            var profile = CurrentProfile;
            this.UpdateEffectsAvailability(profile);
        }

        /// <summary>
        /// Does nothing without a profile. It gives every effect the game's feedback capabilities
        /// and current game, sets value sanitizing from the same capabilities, then repeats the
        /// platform and stroke-override wiring from InitOwners.
        /// </summary>
        private void UpdateEffectsAvailability(MotionEffectsProfile profile)
        {
            if (profile != null)
            {
                var capabilities = PluginManager.Instance.GameManager.GetFeedbackCapabilities(false);
                profile.FeedbackCapabilities = capabilities;
                foreach (var effect in profile.Effects)
                {
                    effect.UpdateAvailability(capabilities);
                    effect.CurrentGame = CurrentGameManager;
                }

                profile.ProfileSettings.CanSanitizeMotionValues = capabilities.UseGimbleLockSanitizer;
                profile?.UpdateCurrentPlatform(this);


                profile.ProfileSettings.GetActuatorStrokeLimitAndOffsetOverride(MotionTarget.Primary).Geometry = GetGeometry(MotionTarget.Primary)?.BaseGeometry?.SettingsBase as IActuatorStroke;
                profile.ProfileSettings.GetActuatorStrokeLimitAndOffsetOverride(MotionTarget.Secondary).Geometry = GetGeometry(MotionTarget.Secondary)?.BaseGeometry?.SettingsBase as IActuatorStroke;
            }
        }

        /// <summary>
        /// Drives the platform toward a zero "Suspended" state in the BeforePark phase and calls
        /// onOver once the geometry has been ready to park for zeroWaitMs. When not exiting, the
        /// wind channels keep their current output, so wind continues through idle or calibration
        /// but stops on exit.
        /// </summary>
        private void UpdateTransitionToZero(TimeData lastDt, Action onOver, IMotionInputData motionInputData, bool exit, int zeroWaitMs = 500)
        {
            var targetState = new GroupedMotionState()
            {
                StateKind = "Suspended",
                Phase = Phase.BeforePark
            };

            if (!exit)
            {
                if (this.HasWind)
                {
                    targetState.PrimaryState.ExtraWindCenterPercent = this.WindMotionAdapter.Settings.OutputStatus.Center;
                    targetState.PrimaryState.ExtraWindLeftPercent = this.WindMotionAdapter.Settings.OutputStatus.Left;
                    targetState.PrimaryState.ExtraWindRightPercent = this.WindMotionAdapter.Settings.OutputStatus.Right;
                }
            }

            var state = StateTransition.DoTransition(lastDt, targetState);

            LastState = state;
            // The ramp ignores game input: the geometry receives an empty MotionInputData.
            var geometryResult = GeometryAggregator.UpdateCore(lastDt, state, new MotionInputData());

            Output.Update(geometryResult);
            this.LastCompositeGeometryResult = geometryResult;
            bool calibration = true;
            for (int i = 0; i < MotionCompensations.Length; i++)
            {
                var mc = MotionCompensations[i];
                // The compensation handlers receive true where the live path in Update passes
                // false; a missing secondary geometry gets default six-DOF compensation settings.
                mc.Update(geometryResult,
                    this.GeometryAggregator.GetGeometry(MotionTarget.Primary).MotionCompensationSettings,
                    this.GeometryAggregator.GetGeometry(MotionTarget.Secondary)?.MotionCompensationSettings ?? new SixDofsMotionCompensationSettings(),
                    GetActiveMotionCompensationFilterSettings(),
                    MotionCompensationOverride,
                    WitMotionManager.GetSensorValues(),
                    calibration, this.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.IsContinuousYawEnabled() ?? false);
            }

            // While the transition is still moving and not yet at the target positions, the park
            // timer is cleared so the wait restarts.
            if (StateTransition.InTransition && !state.ArePositionsEquals(targetState, exit))
            {
                isZeroSince = null;
                return;
            }

            if (GeometryAggregator.IsReadyForPark(targetState))
            {
                if (isZeroSince == null)
                {
                    isZeroSince = DateTime.UtcNow;
                }

                // The geometry must stay ready to park without a break. For example, with
                // zeroWaitMs 500 and frames every 10 ms, onOver runs on the first frame more than
                // 500 ms after readiness began, and the timer is then cleared.
                if ((DateTime.UtcNow - isZeroSince.Value).TotalMilliseconds > zeroWaitMs)
                {
                    onOver?.Invoke();
                    isZeroSince = null;
                    return;
                }
            }
            else
            {
                isZeroSince = null;
            }
        }

        /// <summary>
        /// Start of the current unbroken ready-to-park period, or null when the platform is not
        /// (yet) ready.
        /// </summary>
        private DateTime? isZeroSince;

        /// <summary>
        /// The global settings unless separate settings are enabled; then the OpenXR settings when
        /// active, otherwise the OpenVR ones.
        /// </summary>
        internal MotionCompensationFilterSettings GetActiveMotionCompensationFilterSettings()
        {
            if (!GlobalMotionCompensationFilterSettings.UseSeparateSettings)
            {
                return GlobalMotionCompensationFilterSettings.GlobalSettings;
            }

            if (GlobalMotionCompensationFilterSettings.OpenXRSettings.IsActive)
            {
                return GlobalMotionCompensationFilterSettings.OpenXRSettings;
            }

            return GlobalMotionCompensationFilterSettings.OpenVRSettings;
        }

        /// <summary>
        /// Processes one frame. An inactive device resets detection, stops the sensor and releases
        /// the compensation handlers. The welcome layer and an invalid configuration force
        /// IsEnabled off, and an identification callback takes over the frame. After that, the
        /// frame goes to the ramp-down, idle, calibration or live path.
        /// </summary>
        internal void Update(TimeData lastDt, MotionInputDataSnapshot currentMotionInputData)
        {
            if (!IsActive)
            {
                this.GlobalMotionCompensationFilterSettings.ResetDetection();
                WitMotionManager.Stop();
                for (int i = 0; i < MotionCompensations.Length; i++)
                {
                    MotionCompensations[i].Allocate(false);
                }

                return;
            }

            // While the welcome layer is shown, motion is disabled; the frame only continues, to
            // finish the ramp-down, while the output is still connected.
            if (this.MotionPluginSettings.ShowLayer)
            {
                this.IsEnabled = false;
                if (Output?.IsConnected == false)
                {
                    return;
                }
            }

            if (IdentificationCallback != null)
            {
                IdentificationCallback(lastDt);
                return;
            }

            if (!IsValid)
            {
                this.IsEnabled = false;
                return;
            }

            mCGuesser.Try(lastDt);

            this.GlobalMotionCompensationFilterSettings.SetCurrentMC(this.mCGuesser.CurrentActive);
            
            foreach (var item in this.MotionCompensations)
            {
                item.Allocate(this.EnableMotionCompensation);
            }

            WitMotionManager.Initialize(lastDt);

            // Both continuous-yaw flags are refreshed every frame because the geometry can change
            // between frames.
            StateTransition.IsContinuousYaw = this.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.IsContinuousYawEnabled() ?? false;
            StateTransition.IsContinuousExtraYaw = YawAxisGeometryHelper.IsUnlimitedYawEnabled(this.GeometryAggregator?.GetGeometry(MotionTarget.Primary));
            GroupedMotionState state = null;
            try
            {
                // Ramp-down when disposing, disabled or already ending. An idling platform is
                // already at rest and is closed at once; otherwise a transition starts once and,
                // when it settles, the output closes and the state sources are cleared. With
                // output not started, the frame falls through, and the enabled-only block below is
                // skipped.
                if (disposing || !IsEnabled || isEndingOutput)
                {
                    if (Output.IsStarted)
                    {
                        if (isIdling.GetValueOrDefault(false))
                        {
                            CloseOutput();
                            IsSuspended = false;
                            return;
                        }

                        if (!isEndingOutput)
                        {
                            StateTransition.StartTransition(lastDt, 2000, 0, false);
                            isEndingOutput = true;
                        }

                        UpdateTransitionToZero(lastDt, () =>
                        {
                            CloseOutput();
                            IsSuspended = false;
                            this.IdleManager.ResetLastActivity();
                            this.SimulatedMotionStateAggregator.Disable();
                            this.DeactivateHopIn();
                            this.RemoteSimulatedMotionStateAggregator.Disable();

                            // The debug window must be closed on the UI thread.
                            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                CrashEffectResultTransitionDebug?.Close();
                            });
                        }, currentMotionInputData, true);
                        return;
                    }
                }

                if (IsEnabled)
                {
                    // A calibration request only survives while the sensor is connected.
                    GoToSensorCalibration = (GoToSensorCalibration || CalibrateSensor) && WitMotionManager.IsConnected;
                    CalibrateSensor = false;
                    GoInIdleMode = IdleManager.ShouldBeIdling(this, currentMotionInputData, ForceSuspend, GoToSensorCalibration);
                    // isIdling null (just started) or true means no ramp is needed, so the
                    // platform holds its last result with KeepAlive, and the wind channels are
                    // recomputed when wind is present. isIdling false ramps to zero first and sets
                    // it true when done.
                    if (GoInIdleMode && Output.IsStarted)
                    {
                        if (GoInIdleMode && isIdling.GetValueOrDefault(true))
                        {
                            // Logs only when arriving from the null state; repeated frames with
                            // isIdling already true are silent.
                            if (!isIdling.GetValueOrDefault())
                            {
                                SimHub.Motion.MotionLogging.Current.Info($"Motion : Idle mode active");
                            }

                            isIdling = true;
                            if (HasWind)
                            {
                                state = LastState.Clone();
                                state.PrimaryState.ExtraWindCenterPercent = this.WindMotionAdapter.Settings.OutputStatus.Center;
                                state.PrimaryState.ExtraWindLeftPercent = this.WindMotionAdapter.Settings.OutputStatus.Left;
                                state.PrimaryState.ExtraWindRightPercent = this.WindMotionAdapter.Settings.OutputStatus.Right;
                                var geometryResult = GeometryAggregator.UpdateCore(lastDt, state, new MotionInputData());
                                this.LastCompositeGeometryResult = geometryResult;
                            }

                            Output.KeepAlive(LastCompositeGeometryResult);
                            return;
                        }
                        else if (!isGoingToIdle)
                        {
                            SimHub.Motion.MotionLogging.Current.Info($"Motion : Going to idle mode");
                            StateTransition.StartTransition(lastDt, 2000, 0, false);
                            isGoingToIdle = true;
                        }

                        UpdateTransitionToZero(lastDt, () =>
                        {
                            isIdling = true;
                            StateTransition.Reset();
                            isGoingToIdle = false;
                        }, currentMotionInputData, false);
                        return;
                    }

                    // Leaving idle, or cancelling a ramp toward it, restarts the live transition
                    // with the reconnect grace delay.
                    if (!GoInIdleMode)
                    {
                        if ((isIdling.GetValueOrDefault() || isGoingToIdle))
                        {
                            if (isIdling.GetValueOrDefault())
                            {
                                SimHub.Motion.MotionLogging.Current.Info($"Motion : Exiting Idle mode");
                            }

                            IdleOrOffToStartTransition(lastDt);
                            isGoingToIdle = false;
                            isIdling = false;
                        }
                    }

                    // Calibration needs a started output that already takes live data. When
                    // isCalibrating is null or true the request is cleared without another ramp;
                    // when it is false the platform ramps to zero, waits 800 ms and then
                    // calibrates the sensor.
                    if (GoToSensorCalibration && Output.IsStarted && Output.IsReadyForLiveMotionData())
                    {
                        if (GoToSensorCalibration && isCalibrating.GetValueOrDefault(true))
                        {
                            isCalibrating = false;
                            GoToSensorCalibration = false;
                            this.IdleManager.ResetLastActivity();
                            return;
                        }
                        else if (!isGoingToCalibration)
                        {
                            SimHub.Motion.MotionLogging.Current.Info($"Motion : Going to sensor calibration mode");
                            StateTransition.StartTransition(lastDt, 2000, 0, false);
                            isGoingToCalibration = true;
                        }

                        UpdateTransitionToZero(lastDt, () =>
                        {
                            GoToSensorCalibration = false;
                            isCalibrating = true;
                            SimHub.Motion.MotionLogging.Current.Info($"Motion : Calibrating sensor");
                            WitMotionManager.Calibrate();
                            StateTransition.Reset();
                            isGoingToCalibration = false;
                        }, currentMotionInputData, false, 800);
                        return;
                    }
                    // Ending calibration restarts the live transition without the grace delay.
                    if (!GoToSensorCalibration)
                    {
                        if ((isCalibrating.GetValueOrDefault() || isGoingToCalibration))
                        {
                            if (isCalibrating.GetValueOrDefault())
                            {
                                SimHub.Motion.MotionLogging.Current.Info($"Motion : exiting calibration");
                            }

                            IdleOrOffToStartTransition(lastDt, false);
                            isGoingToCalibration = false;
                            isCalibrating = false;
                        }
                    }

                    // Effect output first, then GetMotionState applies overrides, safety and
                    // suspension, and smooths the result through the transition.
                    state = EffectsProcessor.Process(this, currentMotionInputData);
                    state = GetMotionState(lastDt, state);

                    // Once the output has started but is not yet ready, the first frame computes a
                    // result in the ExitPark phase and later frames reuse it until live data is
                    // accepted. Suspension and idling feed empty input to the geometry.
                    if (StartOutput(lastDt))
                    {
                        CompositeGeometryResult geometryResult = null;
                        var ready = Output.IsReadyForLiveMotionData();
                        if (this.LastCompositeGeometryResult == null || ready)
                        {
                            if (!ready)
                            {
                                state.Phase = Phase.ExitPark;
                            }
                            geometryResult = GeometryAggregator.UpdateCore(lastDt, state, IsSuspended || GoInIdleMode ? new MotionInputData() : currentMotionInputData);
                        }
                        else
                        {
                            geometryResult = this.LastCompositeGeometryResult;
                        }

                        // If idling was requested on the same frame the output started, the result
                        // is stored but not sent to the output or the compensation handlers.
                        if (!GoInIdleMode)
                        {
                            Output.Update(geometryResult);
                            for (int i = 0; i < MotionCompensations.Length; i++)
                            {
                                var mc = MotionCompensations[i];
                                mc.Update(geometryResult,
                                    this.GeometryAggregator.GetGeometry(MotionTarget.Primary).MotionCompensationSettings,
                                    this.GeometryAggregator.GetGeometry(MotionTarget.Secondary)?.MotionCompensationSettings ?? new SixDofsMotionCompensationSettings(),
                                    GetActiveMotionCompensationFilterSettings(),
                                    MotionCompensationOverride,
                                    WitMotionManager.GetSensorValues(),
                                    false,
                                    this.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.IsContinuousYawEnabled() ?? false);
                            }

                            // The sensor is fed only with results from live data.
                            if (ready)
                            {
                                WitMotionManager.Update(geometryResult.PrimaryGeometryResult, lastDt);
                            }
                        }

                        LastCompositeGeometryResult = geometryResult;
                    }
                }
            }
            finally
            {
                // Runs on every exit from the try block, including early returns; LastState keeps
                // its old value when no new state was produced.
                LastState = state ?? LastState;
            }
        }


        /// <summary>
        /// Written by Update and the ramp, read by the UI copy and KeepAlive; CloseOutput sets it
        /// to null.
        /// </summary>
        internal CompositeGeometryResult LastCompositeGeometryResult;
        /// <summary>
        /// Snapshot for the UI, replaced on each UpdateUIData with a new empty result when no live
        /// result exists.
        /// </summary>
        public CompositeGeometryResult LastCompositeGeometryResultUI { get; private set; }

        private GeometryResult lastGeometryResultUI;
        [JsonIgnore]
        public GeometryResult LastGeometryResultUI
        {
            get => lastGeometryResultUI; private set
            {
                if (Equals(lastGeometryResultUI, value))
                {
                    return;
                }

                lastGeometryResultUI = value;
                RaisePropertyChanged(nameof(LastGeometryResultUI));
            }
        }

        /// <summary>
        /// Dev-mode debug window managed by ShowFilterDiag; a null value means it is not open.
        /// </summary>
        private CrashEffectResultTransitionDebug CrashEffectResultTransitionDebug;

        /// <summary>
        /// Header controls are cleared on the UI thread. LastClose starts the reconnect cooldown,
        /// and dropping the last result makes the next start compute a fresh ExitPark result.
        /// </summary>
        private void CloseOutput()
        {
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                HeaderControls.Clear();
            });
            isEndingOutput = false;
            Output.Stop();
            QuickMotionTest.Disable();
            this.LastCloseStorage.LastClose = DateTime.UtcNow;
            StateTransition.Reset();
            LastCompositeGeometryResult = null;
        }

        /// <summary>
        /// Refreshes everything the UI binds to from the latest frame's results. Any exception is
        /// logged rather than thrown, so a UI failure does not escape to the caller.
        /// </summary>
        internal void UpdateUIData(TimeData timeData)
        {
            try
            {
                ShowFilterDiag();
                FiltersTracker.UpdateUIData();
                GlobalMotionCompensationFilterSettings.UpdateUIData(this);
                LastGeometryResultUI = LastGeometryResult ?? new GeometryResult() { MotionState = new MotionState() };
                LastCompositeGeometryResultUI = LastCompositeGeometryResult ?? new CompositeGeometryResult();

                if (CrashEffectResultTransitionDebug != null)
                {
                    StateTransition.UpdateUIData();
                    EffectsProcessor.UpdateUIData();
                }

                var primResult = LastCompositeGeometryResultUI.PrimaryGeometryResult;
                var secResult = LastCompositeGeometryResultUI.SecondaryGeometryResult;

                // Each collection is resized with SetSize only when the result carries that list,
                // with new entries from the PrimaryAxisState factory.
                if (primResult?.PrimaryAxisStates != null)
                {
                    PrimaryAxisStates.SetSize(primResult?.PrimaryAxisStates?.Count() ?? 0, () => new PrimaryAxisState());
                }

                if (secResult?.PrimaryAxisStates != null)
                {
                    SecondaryAxisStates.SetSize(secResult?.PrimaryAxisStates?.Count() ?? 0, () => new PrimaryAxisState());
                }

                if (primResult?.BeltAxisStates != null)
                {
                    BeltAxisStates.SetSize(primResult?.BeltAxisStates?.Count() ?? 0, () => new PrimaryAxisState());
                }

                // With no result the comparison with a null count is false, so the loop does not
                // run.
                for (int i = 0; i < primResult?.PrimaryAxisStates?.Count(); i++)
                {
                    PrimaryAxisStates[i].Role = primResult.PrimaryAxisStates[i].Role;
                    PrimaryAxisStates[i].ValuePercent = primResult.PrimaryAxisStates[i].ValuePercent;
                    PrimaryAxisStates[i].ValueCenterPercent = primResult.PrimaryAxisStates[i].ValueCenterPercent;
                }

                for (int i = 0; i < secResult?.PrimaryAxisStates?.Count(); i++)
                {
                    SecondaryAxisStates[i].Role = secResult.PrimaryAxisStates[i].Role;
                    SecondaryAxisStates[i].ValuePercent = secResult.PrimaryAxisStates[i].ValuePercent;
                    SecondaryAxisStates[i].ValueCenterPercent = secResult.PrimaryAxisStates[i].ValueCenterPercent;
                }

                for (int i = 0; i < primResult?.BeltAxisStates?.Count(); i++)
                {
                    BeltAxisStates[i].Role = this.LastGeometryResultUI.BeltAxisStates[i].Role;
                    BeltAxisStates[i].ValuePercent = this.LastGeometryResultUI.BeltAxisStates[i].ValuePercent;
                    BeltAxisStates[i].ValueCenterPercent = this.LastGeometryResultUI.BeltAxisStates[i].ValueCenterPercent;
                }

                SimulatedMotionStateAggregator.UpdateUIData(timeData, this);

                // DeviceState is derived here, on the UI update, rather than in Update.
                UpdateDeviceState();
                // For example, with DisconnectReconnectDelay 10 and the output closed 4 seconds
                // ago, the cooldown fraction is 0.4 and is shown while enabled; otherwise the
                // running transition's progress is shown, or 1 when no transition runs.
                TransitionPosition = currentCooldownPercent > 0 && IsEnabled ? currentCooldownPercent : (StateTransition.InTransition && StateTransition.TransitionProgress > 0 ? StateTransition.TransitionProgress : 1);

                GeometryAggregator?.UpdateUIData();
                Output?.UpdateUIData();
                WitMotionManager?.UpdateUIData();
                OpenXRMC?.UpdateUIData();

                // CurrentProfile is read without a null check; a failure here is caught and logged
                // below.
                for (int i = 0; i < this.CurrentProfile.Effects.Count; i++)
                {
                    var item = CurrentProfile.Effects[i];
                    if (item != null)
                    {
                        item.UpdateUIData(timeData);
                    }
                }
            }
            catch (System.Exception e)
            {
                SimHub.Motion.MotionLogging.Current.Error(e);
            }
        }

        /// <summary>
        /// The primary part of the last composite result, or null when there is none.
        /// </summary>
        internal GeometryResult LastGeometryResult => LastCompositeGeometryResult?.PrimaryGeometryResult;


        [JsonIgnore]
        public ObservableCollection<PrimaryAxisState> PrimaryAxisStates { get; internal set; } = new ObservableCollection<PrimaryAxisState>();
        [JsonIgnore]
        public ObservableCollection<PrimaryAxisState> SecondaryAxisStates { get; internal set; } = new ObservableCollection<PrimaryAxisState>();
        [JsonIgnore]
        public ObservableCollection<PrimaryAxisState> BeltAxisStates { get; internal set; } = new ObservableCollection<PrimaryAxisState>();

        private bool forceOnline = false;
        [JsonIgnore]

        public bool ForceOnline { get => forceOnline; set { if (forceOnline == value) { return; } forceOnline = value; RaisePropertyChanged(nameof(ForceOnline)); } }
        private bool forceOnlineOverride = false;
        [JsonIgnore]
        public bool ForceOnlineOverride { get => forceOnlineOverride; set { if (forceOnlineOverride == value) { return; } forceOnlineOverride = value; RaisePropertyChanged(nameof(ForceOnlineOverride)); } }

        private bool isActive;
        /// <summary>
        /// Set from outside the class; while false, Update releases the sensor and the compensation
        /// handlers and does nothing else.
        /// </summary>
        public bool IsActive { get => isActive; internal set { if (isActive == value) return; isActive = value; RaisePropertyChanged(nameof(IsActive)); } }

        /// <summary>
        /// Sources override each other in order: effect output, the remote source, the local
        /// simulated source, hop-in, the quick test and finally an OpenXR pose. Safety and
        /// suspension checks then take precedence, and any change of StateKind from LastState
        /// starts a transition.
        /// </summary>
        private GroupedMotionState GetMotionState(TimeData timeData, GroupedMotionState currentState)
        {
            if (RemoteSimulatedMotionStateAggregator.IsEnabled)
            {
                currentState = RemoteSimulatedMotionStateAggregator.GetState(timeData, this);
            }

            if (SimulatedMotionStateAggregator.IsEnabled)
            {
                currentState = SimulatedMotionStateAggregator.GetState(timeData, this);
            }

            var hopInPose = HopInPose;
            if (HopInActive && hopInPose != null)
            {
                currentState = hopInPose.Clone();
                currentState.StateKind = "HopIn";
                currentState.IsSimulatedState = true;
            }

            if (QuickMotionTest.IsEnabled)
            {
                currentState = QuickMotionTest.GetState(GetGeometry(MotionTarget.Primary), timeData, this);
            }

            var openXRState = OpenXRMC.GetPose(GetGeometry(MotionTarget.Primary), timeData, this);

            if (openXRState != null)
            {
                currentState = openXRState;
            }

            var startTime = 2000;
            // On failure or a safety stop, the platform holds a pose built from LastState through
            // the GroupedMotionState constructor. This pose is made on the first such frame and
            // reused until the condition clears, with a start time of at least 4000.
            if (Output.ConnectionState == OutputConnectionState.Failure)
            {
                eStopState = eStopState ?? new GroupedMotionState(eStopState ?? LastState ?? currentState);
                startTime = Math.Max(Output.MotionDevice.PowerSettings.AfterConnectMotionDelay, 4000);
                eStopState.StateKind = "SafetyStopped";
                currentState = eStopState;
            }
            else if (Output.IsSafetyStopped())
            {
                eStopState = eStopState ?? new GroupedMotionState(eStopState ?? LastState ?? currentState);
                eStopState = eStopState ?? LastState ?? currentState;
                startTime = Math.Max(Output.MotionDevice.PowerSettings.AfterConnectMotionDelay, 4000);
                eStopState.StateKind = "SafetyStopped";
                currentState = eStopState;
            }
            else
            {
                // The first normal frame after a safety stop clears the held pose and keeps the
                // longer start time, so the return to motion is slower.
                if (eStopState != null)
                {
                    eStopState = null;
                    startTime = Math.Max(Output.MotionDevice.PowerSettings.AfterConnectMotionDelay, 4000);
                }

                // Suspension still lets every effect update its own suspended state.
                if (IsSuspended)
                {
                    currentState = new GroupedMotionState() { StateKind = "Suspended" };
                    foreach (var item in this.CurrentProfile.Effects)
                    {
                        item.UpdateSuspended();
                    }
                }

                if (ForceSuspend)
                {
                    currentState = new GroupedMotionState() { StateKind = "ForceSuspend" };
                }

                // Until the output accepts live data, the state is an empty "NotReady" one, which
                // comes after the suspension checks so it wins over them.
                if (!Output.IsReadyForLiveMotionData())
                {
                    currentState = new GroupedMotionState() { StateKind = "NotReady" };
                }
            }

            // For example, going from "Unknown" to "Suspended" starts a transition lasting
            // startTime; frames with an unchanged kind only continue the current one.
            if (currentState.StateKind != LastState.StateKind)
            {
                StateTransition.StartTransition(timeData, startTime, 0, false);
            }

            var newState = StateTransition.DoTransition(timeData, currentState);
            // The transition's result takes the kind of the requested state, so the next frame
            // compares against it.
            newState.StateKind = currentState.StateKind;
            return newState;
        }

        /// <summary>
        /// Removes every effect of type T from the profile.
        /// </summary>
        private void RemoveIfExisting<T>(MotionEffectsProfile p)
        {
            p.Effects.RemoveAll(e => e is T);
        }

        /// <summary>
        /// Orders effects by their type's index in the list; types not in the list get 99999 and
        /// sort after all listed ones.
        /// </summary>
        private void Sort(MotionEffectsProfile p, List<Type> types)
        {
            var typeOrder = types.ToList();
            p.Effects.SortObservable(i => { var index = typeOrder.IndexOf(i.GetType()); return index < 0 ? 99999 : index; });
        }

        /// <summary>
        /// The held pose during a failure or safety stop; null otherwise.
        /// </summary>
        private GroupedMotionState eStopState = null;

        /// <summary>
        /// Returns true when the output is already running. Otherwise it clears the idle and
        /// calibration state and checks the reconnect cooldown. Once the cooldown has passed, and
        /// unless disposing, it applies settings and starts the output. It returns true only when
        /// the output is immediately connected or failed.
        /// </summary>
        private bool StartOutput(TimeData timeData)
        {
            if (Output.IsStarted)
            {
                return true;
            }

            if (!Output.IsStarted)
            {
                this.IdleManager.ResetLastActivity();
                isGoingToCalibration = false;
                CalibrateSensor = false;
                isCalibrating = false;
                GoToSensorCalibration = false;
                if ((DateTime.UtcNow - LastCloseStorage.LastClose).TotalSeconds > PowerSettings.DisconnectReconnectDelay)
                {
                    currentCooldownPercent = 0;
                    if (!disposing)
                    {
                        SimHub.Motion.MotionLogging.Current.Info($"Motion : Starting motion, {Geometry.Name} {Geometry.VariationName}".Trim());
                        IsSuspended = false;
                        GeometryAggregator.ApplySettings();
                        Output.ApplySettings();
                        Output.Start(false);
                        System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // Header controls are UI elements, so they are built on the UI thread.
                            HeaderControls = new ObservableCollection<Control>(Output.GetHeaderControls());
                        });
                        if (Output.ConnectionState == OutputConnectionState.Connected || Output.ConnectionState == OutputConnectionState.Failure)
                        {
                            // isIdling becomes null so the idle branch in Update can go straight
                            // to idle without a ramp.
                            isIdling = null;
                            IdleManager.ResetLastActivity();
                            IdleOrOffToStartTransition(timeData);
                            return true;
                        }
                    }
                }
                else
                {
                    // For example, with a delay of 5 seconds and 2 seconds elapsed, the fraction
                    // is 0.4 and the method returns false; with a delay of 0 the fraction is 0.
                    currentCooldownPercent = this.PowerSettings.DisconnectReconnectDelay > 0 ? (DateTime.UtcNow - LastCloseStorage.LastClose).TotalSeconds / this.PowerSettings.DisconnectReconnectDelay : 0;
                }
            }
            return false;
        }

        private double currentCooldownPercent;
        private bool disposing;
        private bool isEndingOutput;
        private bool isGoingToIdle;
        /// <summary>
        /// Null until the idle logic has run since the last start, true while idling, false after
        /// leaving idle or while ramping toward it.
        /// </summary>
        private bool? isIdling = null;
        private bool isGoingToCalibration;
        /// <summary>
        /// Null before the first start, set false by StartOutput, and true from the end of the
        /// calibration ramp until the request is finished.
        /// </summary>
        private bool? isCalibrating;

        /// <summary>
        /// The debug window exists only in dev mode with the transitions view on and motion
        /// enabled. It is created synchronously on the UI thread, closed otherwise, and the field
        /// is cleared when the window closes on its own.
        /// </summary>
        private void ShowFilterDiag()
        {
            if (MotionPluginSettings.DevMode && MotionPluginSettings.EnableTransitionsView && IsEnabled)
            {
                if (CrashEffectResultTransitionDebug == null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        CrashEffectResultTransitionDebug = new CrashEffectResultTransitionDebug() { StateSwitchTransition = StateTransition, CrashTransition = EffectsProcessor.crashStateTransition, EffectsSettingsTransition = EffectsProcessor.switchEffectResultTransition, ShowCloseButton = false };
                        CrashEffectResultTransitionDebug.Closed += (s, e) =>
                        {
                            CrashEffectResultTransitionDebug = null;
                        };
                        CrashEffectResultTransitionDebug.Show();
                    });
                }
            }
            else if (CrashEffectResultTransitionDebug != null)
            {
                var w = CrashEffectResultTransitionDebug;
                CrashEffectResultTransitionDebug = null;
                System.Windows.Application.Current.Dispatcher.Invoke(() => w.Close());
            }
        }

        /// <summary>
        /// Forgets the last state by resetting it to "Unknown" and restarts the transition; with
        /// graceDelay the start is delayed by AfterConnectMotionDelay multiplied by 1000.
        /// </summary>
        private void IdleOrOffToStartTransition(TimeData timeData, bool graceDelay = true)
        {
            LastState = new GroupedMotionState() { StateKind = "Unknown" };
            StateTransition.Reset();
            StateTransition.StartTransition(timeData, 2000, graceDelay ? PowerSettings.AfterConnectMotionDelay * 1000 : 0, false);
        }

        /// <summary>
        /// Maps validity, suspension, IsEnabled and the output's connection state to DeviceState.
        /// For example, an enabled device whose output reports NotFound becomes NotFound and counts
        /// as a failure.
        /// </summary>
        private void UpdateDeviceState()
        {
            bool gotFailure = false;
            if (!IsValid)
            {
                DeviceState = MotionDeviceState.NotConfigured;
                return;
            }
            else if (IsSuspended && Output.IsConnected)
            {
                DeviceState = MotionDeviceState.Suspended;
            }
            else if (!IsEnabled && Output.IsConnected)
            {
                DeviceState = MotionDeviceState.Stopping;
            }
            else if (IsEnabled && !Output.IsConnected)
            {
                if (Output.ConnectionState == OutputConnectionState.Failure)
                {
                    DeviceState = MotionDeviceState.Failure;
                    gotFailure = true;
                }
                else if (Output.ConnectionState == OutputConnectionState.NotFound)
                {
                    DeviceState = MotionDeviceState.NotFound;
                    gotFailure = true;
                }
                else if (currentCooldownPercent > 0)
                {
                    DeviceState = MotionDeviceState.Cooldown;
                }
                else
                {
                    DeviceState = MotionDeviceState.Starting;
                }
            }
            else if (IsEnabled && Output.IsConnected)
            {
                if (Output.IsSafetyStopped())
                {
                    DeviceState = MotionDeviceState.EStop;
                }
                else if (GoToSensorCalibration && isCalibrating == false)
                {
                    DeviceState = MotionDeviceState.GoingToCalibration;
                }
                else if (GoToSensorCalibration && isCalibrating.GetValueOrDefault())
                {
                    DeviceState = MotionDeviceState.Calibrating;
                }
                else if (GoInIdleMode && isIdling == false) //Going to idle
                {
                    DeviceState = MotionDeviceState.GoingToIdle;
                }
                else if (GoInIdleMode && isIdling.GetValueOrDefault()) //Idling
                {
                    DeviceState = MotionDeviceState.Idle;
                }
                else if (!Output.IsReadyForLiveMotionData()) //Waiting for peer
                {
                    DeviceState = MotionDeviceState.Starting;
                }
                else //Regular
                {
                    DeviceState = MotionDeviceState.Active;
                }
            }
            else if (!IsEnabled && !Output.IsConnected)
            {
                DeviceState = MotionDeviceState.Disabled;
            }

            // The error sound plays only on the update where a failure first appears, not on every
            // update while it lasts.
            if (!wasError && gotFailure)
            {
                if (UseErrorSound)
                {
                    SimHub.Plugins.PluginManager.Instance.GetPlugin<SimHub.Plugins.IAudioPlayPlugin>()?.Play("Sounds\\Motion-Error.mp3");
                }
            }
            wasError = gotFailure;

            IsSafetyStopped = IsRunning && Output?.IsSafetyStopped() == true;
        }

        private bool wasError;
        private bool crashDetectionSound;

        /// <summary>
        /// Replaces Output with a new instance of its runtime type with default settings, so the
        /// current instance's settings are not carried over.
        /// </summary>
        public virtual void ResetOutputSettings()
        {
            if (Output != null)
            {
                Output = (Activator.CreateInstance(Output.GetType()) as IMotionOutput).ToAggregated();
                Output.LoadDefaultSettings();
            }
        }

        /// <summary>
        /// Rebuilds the primary geometry as fresh instances of the same base and axis types,
        /// dropping all tuned values; the secondary geometry is left alone.
        /// </summary>
        internal void ResetGeometrySettings()
        {
            var geometry = GetGeometry(MotionTarget.Primary);
            if (geometry != null)
            {
                var newGeometry = (ICompositeGeometry)Activator.CreateInstance(geometry.GetType());
                if (newGeometry is IGenericCompositeGeometry newComposite)
                {
                    if (geometry is IGenericCompositeGeometry currentComposite)
                    {
                        foreach (var axis in currentComposite.Axis)
                        {
                            newComposite.Axis.Add((IMotionExtraAxis)Activator.CreateInstance(axis.GetType()));
                        }
                    }
                }
                SetGeometry(MotionTarget.Primary, newGeometry);
            }
        }

        /// <summary>
        /// Game data goes to the output each time, and to the wind adapter only when a wind axis
        /// exists.
        /// </summary>
        internal void DataUpdate(PluginManager pluginManager, GameData data)
        {
            Output?.DataUpdate(pluginManager, data);
            if (HasWind)
            {
                WindMotionAdapter.DataUpdate(pluginManager, ref data);
            }
        }

        /// <summary>
        /// One entry of GetEffectsTypes: the effect type, whether a new instance starts enabled,
        /// and the game family it is listed for, where Unknown means any family.
        /// </summary>
        public class AvailableEffect
        {
            public AvailableEffect(Type type, bool preEnabled = false, GameFamily targetFamily = GameFamily.Unknown)
            {
                Type = type;
                PreEnabled = preEnabled;
                TargetFamily = targetFamily;
            }

            public GameFamily TargetFamily { get; }

            public Type Type { get; }
            public bool PreEnabled { get; }
        }

        /// <summary>
        /// An unreadable file or one without controllers returns quietly. Otherwise the user either
        /// replaces the current controllers, after a confirmation, or appends them to the existing
        /// aggregator, with each appended controller reviewed in turn.
        /// </summary>
        internal async Task ImportControllers(FrameworkElement owner)
        {
            var openDialog = new Microsoft.Win32.SHOpenFileDialog("MotionOutputSettingExport", Environment.SpecialFolder.Personal, new[] { "SimHub" });
            openDialog.Filter = "Motion Output Setting (*.shmotioncontroller)|*.shmotioncontroller";
            if (openDialog.ShowDialog() == true)
            {
                var settings = openDialog.FileName.FromJsonFileOrDefault<MotionControllerSettings>();
                // An unreadable file or a file without a controller is ignored.
                if (settings?.Output == null)
                    return;
                var outputs = GetAllOutputs(settings.Output);
                var dialog = new OutputsImportDialog() { Outputs = outputs };
                if (await dialog.ShowDialogWindowAsync(owner) == DialogResult.OK)
                {
                    if (!dialog.AppendControllers)
                    {
                        if (settings != null && settings.Output != null)
                        {
                            var res = await SHMessageBox.Show("Do you want to replace your existing controllers ? (motion effects profiles won't be changed)", "Import controller", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (res == DialogResult.Yes)
                            {
                                // An aggregator from the file becomes Output; a single controller
                                // is wrapped in a new aggregator and reviewed.
                                if (settings.Output is ControllersAggregatorOutput)
                                {
                                    Output = settings.Output.ToAggregated();
                                    Output.ResetSetupWarnings();
                                }
                                else
                                {
                                    var aggregator = new ControllersAggregatorOutput();
                                    aggregator.AddController(settings.Output);

                                    Output = aggregator;
                                    settings.Output.ResetSetupWarnings();
                                    await ReviewAggregator.ReviewController(settings.Output, owner);
                                }
                            }
                        }
                    }
                    else if (Output is ControllersAggregatorOutput aggr)
                    {
                        foreach (var item in outputs)
                        {
                            aggr.AddController(item);
                            await ReviewAggregator.ReviewController(item, owner);
                        }
                    }
                    else
                    {
                        var aggregator = new ControllersAggregatorOutput();
                        aggregator.AddController(Output);
                        foreach (var item in outputs)
                        {
                            aggregator.AddController(item);
                            await ReviewAggregator.ReviewController(item, owner);
                        }
                        Output = aggregator;
                    }

                }
            }
        }

        /// <summary>
        /// Flattens an aggregator into its controllers; any other output becomes a one-item list.
        /// </summary>
        private List<IMotionOutput> GetAllOutputs(IMotionOutput output)
        {
            if (output is ControllersAggregatorOutput agg)
            {
                return agg.AggregatedOutputs.Select(i => i.Output).ToList();
            }
            else
            {
                return new List<IMotionOutput>() { output };
            }
        }

        internal void CloseChildViews()
        {
            MotionDeviceViewsManager.CloseChildViews();
            Output?.CloseChildViews();
        }

        public bool CrashDetectionSound { get => crashDetectionSound; set { if (crashDetectionSound == value) return; crashDetectionSound = value; RaisePropertyChanged(nameof(CrashDetectionSound)); } }

        internal void AfterSaving()
        {
            Output?.AfterSaving();
        }

        /// <summary>
        /// The output is handled before the primary geometry; the secondary geometry is not
        /// included.
        /// </summary>
        internal void AfterLoading()
        {
            Output?.AfterLoading();
            Geometry?.AfterLoading();
        }

        internal void TriggerCrashProtection()
        {
            EffectsProcessor.TriggerCrashProtection();
        }

        /// <summary>
        /// Replaced with the output's controls when output starts, and cleared when it closes, on
        /// the UI thread in both cases.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<Control> HeaderControls { get => headerControls; private set { if (Equals(headerControls, value)) { return; } headerControls = value; RaisePropertyChanged(nameof(HeaderControls)); } }
        /// <summary>
        /// Set from CalibrateSensor in Update and cleared when the calibration finishes or output
        /// starts.
        /// </summary>
        public bool GoToSensorCalibration { get => goToSensorCalibration; private set { if (goToSensorCalibration == value) { return; } goToSensorCalibration = value; RaisePropertyChanged(nameof(GoToSensorCalibration)); } }

        /// <summary>
        /// Refused when motion is disabled or no sensor is connected. On success the request is
        /// only queued; the next enabled Update acts on it.
        /// </summary>
        public bool TriggerCalibrateSensor()
        {
            if (!IsEnabled || !WitMotionManager.IsConnected)
            {
                return false;
            }

            CalibrateSensor = true;
            return true;
        }

        /// <summary>
        /// Error sound is enabled by default.
        /// </summary>
        private bool useErrorSound = true;
        private ObservableCollection<Control> headerControls = new ObservableCollection<Control>();
        private bool goToSensorCalibration;
    }
}
