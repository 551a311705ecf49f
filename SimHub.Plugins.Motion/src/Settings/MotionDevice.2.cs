/*
 * Holds one motion platform's settings and runs its per-tick control loop. The configuration
 * dialogs build primary and secondary geometries and an aggregated controller output. They store
 * them through GeometryAggregator and the Output setter, and every such change calls InitOwners to
 * rebuild back-references and the derived axis flags. At run time Update is called each tick with
 * an input snapshot. It moves the platform to idle, to sensor calibration or to shutdown by
 * ramping StateTransition to a parked pose. Otherwise it passes effects output through
 * GetMotionState and GeometryAggregator.UpdateCore into Output and the motion compensations.
 * UpdateUIData runs separately and copies the last results into bindable collections and derives
 * DeviceState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Core.UI;
using SimHub.Plugins.Motion.Effects.Implementations;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltCommon;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Sway;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLCommon;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation;
using SimHub.Plugins.Motion.MotionCompensation.OpenVR;
using SimHub.Plugins.Motion.MotionCompensation.OpenXR;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.MotionPresets;
using SimHub.Plugins.Motion.Outputs.ControllersAggregator;
using SimHub.Plugins.Motion.Setup;
using SimHub.Plugins.Motion.UI;
using SimHub.Plugins.Motion.UI.CompactView;
using SimHub.Plugins.Motion.Wind;
using SimHub.Plugins.ProfilesCommon;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using TaltaZa;
using TaltaZa.Extensions;
using DialogResult = System.Windows.Forms.DialogResult;
using NullGeometry = SimHub.Plugins.Motion.Geometry.Null.NullGeometry;

namespace Simhub.Plugins.Motion.Settings
{
    /// <summary>
    /// The debugger shows the id and name, so that several platforms can be told apart while
    /// stepping.
    /// </summary>
    [DebuggerDisplay("MotionDevice Id = {DeviceId}, Name = {Name}")]
    public class MotionDevice : ProfileSettingsBase<MotionEffectsProfile, MotionDevice>
    {
        #region Fields

        /// <summary>
        /// Used until the user renames the platform; the Name setter compares ordinally, so a
        /// change in letter case alone still counts as a change.
        /// </summary>
        private string name = "Default platform setup";

        /// <summary>
        /// Each new instance gets a fresh Guid. When settings are loaded, the serialized DeviceId,
        /// set through its internal setter, replaces it.
        /// </summary>
        private Guid deviceId = Guid.NewGuid();

        private bool hideHapticsWarning;

        private bool enableDryRunMode;


        /// <summary>
        /// Keyed by the base geometry's type name. Holds the last settings seen for each geometry
        /// type, so that picking a type again in the geometry dialog restores what was entered
        /// before. It is serialized, so these settings persist with the device.
        /// </summary>
        [JsonProperty]
        internal Dictionary<string, IMotionGeometry> PastGeometries { get; } = new Dictionary<string, IMotionGeometry>();
        /// <summary>
        /// Same role as PastGeometries, but for the secondary geometry, so primary and secondary
        /// settings of the same type do not overwrite each other.
        /// </summary>
        [JsonProperty]
        internal Dictionary<string, IMotionGeometry> PastSecondaryGeometries { get; } = new Dictionary<string, IMotionGeometry>();
        
        /// <summary>
        /// Keyed by extra-axis type name followed by VariantName. Two variants of the same axis
        /// class therefore keep separate remembered settings.
        /// </summary>
        [JsonProperty]
        internal Dictionary<string, IMotionGeometryItem> PastAxis { get; } = new Dictionary<string, IMotionGeometryItem>();
        /// <summary>
        /// Remembered extra-axis settings for the secondary geometry, keyed like PastAxis.
        /// </summary>
        [JsonProperty]
        internal Dictionary<string, IMotionGeometryItem> PastSecondaryAxis { get; } = new Dictionary<string, IMotionGeometryItem>();


        private MotionPluginSettings motionPluginSettings;
        /// <summary>
        /// Fraction of the reconnect delay already elapsed, written by StartOutput. Any value above
        /// zero means a cooldown is running. For example, a 10 s DisconnectReconnectDelay with the
        /// output closed 4 s ago gives 0.4. UpdateDeviceState and TransitionPosition read it.
        /// </summary>
        private double currentCooldownPercent = 0;

        public FiltersTracker FiltersTracker { get; } = new FiltersTracker();


        /// <summary>
        /// Serialized under an explicit property name.
        /// </summary>
        [JsonProperty("WindMotionAdapter")] public WindMotionAdapter WindMotionAdapter { get; } = new WindMotionAdapter();

        public MotionUIState MotionUIState { get; } = new MotionUIState();
        public CompactViewSettings CompactViewSettings { get; } = new CompactViewSettings();
        public MMFViewerSettings MMFViewerSettings { get; } = new MMFViewerSettings();


        public MCGuesser mCGuesser { get; } = new MCGuesser();
        public GlobalMotionCompensationFilterSettings GlobalMotionCompensationFilterSettings { get; } = new GlobalMotionCompensationFilterSettings();
        public Simhub.Plugins.Motion.Models.PowerSettings PowerSettings { get; } = new Simhub.Plugins.Motion.Models.PowerSettings();


        /// <summary>
        /// Holds the time of the last CloseOutput, which StartOutput compares against
        /// DisconnectReconnectDelay. It is excluded from this object's JSON.
        /// </summary>
        [JsonIgnore] public LastCloseStorage LastCloseStorage { get; } = new LastCloseStorage();

        /// <summary>
        /// Set by Stop. Once true, Update ramps the output down to zero and StartOutput refuses to
        /// start it again.
        /// </summary>
        private bool disposing;

        /// <summary>
        /// True from the first shutdown tick until CloseOutput runs. It keeps Update in the
        /// shutdown branch even if IsEnabled changes back meanwhile.
        /// </summary>
        private bool isEndingOutput = false;
        /// <summary>
        /// True while ramping towards the idle pose, before isIdling becomes true.
        /// </summary>
        private bool isGoingToIdle = false;
        /// <summary>
        /// Tri-state: null right after the output starts, true once the idle pose is reached, and
        /// false after idle has been left. The null state makes the idle branch in Update skip the
        /// ramp.
        /// </summary>
        private bool? isIdling = null;
        /// <summary>
        /// True while ramping towards the calibration pose, before the sensor calibration runs.
        /// </summary>
        private bool isGoingToCalibration = false;

        /// <summary>
        /// Tri-state like isIdling. It is true after the calibration callback has run and is reset
        /// to false when the output restarts or calibration is left.
        /// </summary>
        private bool? isCalibrating = null;

        /// <summary>
        /// Shared blender between successive motion states. Every phase change (start, idle,
        /// calibration, shutdown, state-kind switch) restarts it, so only one ramp is active at a
        /// time.
        /// </summary>
        public SwitchEffectResultTransition StateTransition { get; } = new SwitchEffectResultTransition(true, 0.2);
        /// <summary>
        /// Decides each tick whether the platform should idle; its last-activity timer is reset on
        /// every start, exit or calibration.
        /// </summary>
        private IdleManager IdleManager = new IdleManager();

        /// <summary>
        /// Starts as Disabled; only UpdateDeviceState changes it, and it is not serialized.
        /// </summary>
        private MotionDeviceState deviceState = MotionDeviceState.Disabled;
        private ICompositeGeometry geometry;
        private ICompositeGeometry secondaryGeometry;
        private bool isEnabled;
        private bool goInIdleMode;
        private bool isSuspended;
        private bool calibrateSensor;
        private bool isSafetyStopped;
        private BeltAxisBase beltAxis;
        private IMotionGeometryItem tractionLossAxis;
        private SwayAxis swayAxis;
        private SurgeAxis surgeAxis;
        private bool hasTractionLoss;
        private bool hasMainAndHaptics;
        private bool hasPrimaryAndSecondary;
        private bool hasWind;
        private ControllersAggregatorOutput output;
        private bool enableMotionCompensation;

        /// <summary>
        /// Built in the constructor with OpenXR first, then OpenVR. Every motion compensation loop
        /// walks this array in that order.
        /// </summary>
        [JsonIgnore]
        private readonly IMotionCompensation[] MotionCompensations;

        private double transitionPosition;
        private Action<ITimeData> identificationCallback;
        private bool forceSuspend;
        private bool startStopInProgress;
        private CrashEffectResultTransitionDebug CrashEffectResultTransitionDebug;
        /// <summary>
        /// Frozen state held while the output has failed or reports a safety stop. It is created
        /// once per stop episode and cleared when the output recovers.
        /// </summary>
        private GroupedMotionState eStopState;
        /// <summary>
        /// Last composite result sent to the output. CloseOutput sets it to null, so the next start
        /// computes a fresh result instead of reusing a stale pose.
        /// </summary>
        internal CompositeGeometryResult LastCompositeGeometryResult;
        private CompositeGeometryResult lastCompositeGeometryResultUI;
        private GeometryResult lastGeometryResultUI;
        /// <summary>
        /// Bindable per-axis values. UpdateUIData resizes this collection and the two below and
        /// overwrites their items in place, so bindings keep the same objects.
        /// </summary>
        private ObservableCollection<PrimaryAxisState> primaryAxisStates = new ObservableCollection<PrimaryAxisState>();
        private ObservableCollection<PrimaryAxisState> secondaryAxisStates = new ObservableCollection<PrimaryAxisState>();
        private ObservableCollection<PrimaryAxisState> beltAxisStates = new ObservableCollection<PrimaryAxisState>();
        private bool forceOnline;
        private bool forceOnlineOverride;
        private bool isActive;
        private bool wasError;
        private bool useErrorSound = true;
        private bool crashDetectionSound;
        private ObservableCollection<Control> headerControls = new ObservableCollection<Control>();
        private bool goToSensorCalibration;

        #endregion Fields

        #region Construtor

        /// <summary>
        /// Each helper receives this instance as owner. The auto motion state settings are attached
        /// to the simulated state aggregators here, and the same wiring is repeated in
        /// OnDeserialized.
        /// </summary>
        public MotionDevice()
        {
            MotionDeviceViewsManager = new MotionDeviceViewsManager(this);
            GeometryAggregator = new GeometryAggregator(this);
            PowerFeatures = new DevicePowerFeatures(this);
            SimulatedMotionStateAggregator.PrimarySimulatedMotionState.AutoMotionStateSettings = AutoMotionStateSettings;
            SimulatedMotionStateAggregator.SecondarySimulatedMotionState.AutoMotionStateSettings = SecondaryAutoMotionStateSettings;

            // Runs after the property initializers, so OpenXRMC and OpenVRMC already exist when
            // the array is built.
            MotionCompensations = new IMotionCompensation[] { OpenXRMC, OpenVRMC };
        }

        #endregion Construtor

        #region Properties

        /// <summary>
        /// Like the other setters here, it returns early on an unchanged value, so PropertyChanged
        /// is only raised on a real change.
        /// </summary>
        public bool HideHapticsWarning
        {
            get => hideHapticsWarning;
            set
            {
                if (hideHapticsWarning == value)
                {
                    return;
                }

                hideHapticsWarning = value;
                RaisePropertyChanged(nameof(HideHapticsWarning));
            }
        }



        public OpenXRMotionCompensation OpenXRMC { get; } = new OpenXRMotionCompensation();
        [JsonIgnore] public MotionDeviceViewsManager MotionDeviceViewsManager { get; }
        [JsonIgnore] public GeometryAggregator GeometryAggregator { get; }
        public event EventHandler OnGeometryChanged;

        public DevicePowerFeatures PowerFeatures { get; }

        /// <summary>
        /// Derived from PowerFeatures without its own change tracking;
        /// OnTrackProfilerAvailableChanged must be called when that feature flag changes so
        /// bindings refresh.
        /// </summary>
        [JsonIgnore] public bool ShouldShowTrackProfiler => PowerFeatures.EnableTrackProfiler;

        public void OnTrackProfilerAvailableChanged()
        {
            RaisePropertyChanged(this, nameof(ShouldShowTrackProfiler));
        }

        public OpenVRMotionCompensation OpenVRMC { get; } = new OpenVRMotionCompensation();

        /// <summary>
        /// The two button captions depend on dry-run mode, so they are notified together with the
        /// flag itself.
        /// </summary>
        public bool EnableDryRunMode
        {
            get => enableDryRunMode;
            set
            {
                if (enableDryRunMode == value)
                {
                    return;
                }

                enableDryRunMode = value;
                RaisePropertyChanged(nameof(this.MotionDisableButtonText));
                RaisePropertyChanged(nameof(this.MotionEnableButtonText));
                RaisePropertyChanged(nameof(EnableDryRunMode));
            }
        }

        public string Name
        {
            get => name;
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                RaisePropertyChanged(nameof(this.Name));
            }
        }

        [JsonProperty]
        public Guid DeviceId
        {
            get => deviceId;
            internal set
            {
                if (deviceId == value)
                {
                    return;
                }

                deviceId = value;
                RaisePropertyChanged(nameof(this.DeviceId));
            }
        }

        /// <summary>
        /// Fixed to true for motion devices and excluded from JSON.
        /// </summary>
        [JsonIgnore] public override bool FilterByGameFamily => true;

        [JsonIgnore]
        public MotionPluginSettings MotionPluginSettings
        {
            get => motionPluginSettings;
            set
            {
                if (Equals(motionPluginSettings, value))
                {
                    return;
                }

                motionPluginSettings = value;
                RaisePropertyChanged(nameof(this.MotionPluginSettings));
            }
        }

        [JsonIgnore] public MotionCompensationOverride MotionCompensationOverride { get; } = new MotionCompensationOverride();

        public WitMotionManager WitMotionManager { get; } = new WitMotionManager();

        [JsonIgnore] public SimulatedMotionStateAggregator SimulatedMotionStateAggregator { get; } = new SimulatedMotionStateAggregator();
        [JsonIgnore] public RemoteSimulatedMotionStateAggregator RemoteSimulatedMotionStateAggregator { get; } = new RemoteSimulatedMotionStateAggregator();
        public AutoMotionStateSettings AutoMotionStateSettings { get; } = new AutoMotionStateSettings(MotionTarget.Primary);
        public AutoMotionStateSettings SecondaryAutoMotionStateSettings { get; } = new AutoMotionStateSettings(MotionTarget.Secondary);
        public QuickMotionTest QuickMotionTest { get; } = new QuickMotionTest();

        internal EffectsProcessor EffectsProcessor { get; } = new EffectsProcessor();
        

        [JsonIgnore] internal GroupedMotionState LastState = new GroupedMotionState("Unknown");

        /// <summary>
        /// All configuration code reads and writes geometries through GeometryAggregator using a
        /// MotionTarget, rather than through the Geometry and SecondaryGeometry fields directly.
        /// </summary>
        public ICompositeGeometry GetGeometry(MotionTarget motionTarget)
        {
            return this.GeometryAggregator.GetGeometry(motionTarget);
        }

        public void SetGeometry(MotionTarget motionTarget, ICompositeGeometry compositeGeometry)
        {
            this.GeometryAggregator.SetGeometry(motionTarget, compositeGeometry);
        }

        /// <summary>
        /// Reattaches the auto motion state settings before the base handler runs. It then calls
        /// InitOwners so that owner links, stroke overrides and the derived axis flags match the
        /// loaded geometry and output.
        /// </summary>
        protected override void OnDeserialized()
        {
            SimulatedMotionStateAggregator.PrimarySimulatedMotionState.AutoMotionStateSettings = AutoMotionStateSettings;
            SimulatedMotionStateAggregator.SecondarySimulatedMotionState.AutoMotionStateSettings = SecondaryAutoMotionStateSettings;
            base.OnDeserialized();
            InitOwners();
        }

        /// <summary>
        /// The setter also notifies CurrentStateDisplay, IsRunning and IsNotStopped, because all
        /// three are computed from this value.
        /// </summary>
        [JsonIgnore]
        public MotionDeviceState DeviceState
        {
            get => deviceState;
            protected set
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

        [JsonIgnore] public StateDisplay CurrentStateDisplay => MotionDeviceStateDisplay.Get(DeviceState);

        public override string FileFilter => "Motion profile (*.shmotionprofile)|*.shmotionprofile";

        /// <summary>
        /// IsValid depends on the geometry, so it is notified before InitOwners refreshes every
        /// derived property from the new value.
        /// </summary>
        public ICompositeGeometry Geometry
        {
            get => geometry;
            set
            {
                if (Equals(geometry, value))
                {
                    return;
                }

                geometry = value;

                RaisePropertyChanged(nameof(IsValid));
                this.InitOwners();

                RaisePropertyChanged(nameof(this.Geometry));
            }
        }

        /// <summary>
        /// Unlike Geometry it does not notify IsValid, because validity only needs the primary
        /// geometry and the output.
        /// </summary>
        public ICompositeGeometry SecondaryGeometry
        {
            get => secondaryGeometry;
            set
            {
                if (Equals(secondaryGeometry, value))
                {
                    return;
                }

                secondaryGeometry = value;

                this.InitOwners();
                RaisePropertyChanged(nameof(this.SecondaryGeometry));
            }
        }

        /// <summary>
        /// The user's request to run. Update reads it each tick to choose between the live path and
        /// the shutdown ramp. The actual output state follows a few ticks later.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }

                isEnabled = value;
                RaisePropertyChanged(nameof(IsNotStopped));
                RaisePropertyChanged(nameof(this.CanSwitch));

                RaisePropertyChanged(nameof(this.IsEnabled));
            }
        }

        /// <summary>
        /// Stays true after disabling while DeviceState still reports a running state, such as
        /// Stopping during the shutdown ramp.
        /// </summary>
        [JsonIgnore] public bool IsNotStopped => IsEnabled || IsRunning;

        [JsonIgnore]
        public bool GoInIdleMode
        {
            get => goInIdleMode;
            set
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
        /// Any state except Disabled, NotFound and NotConfigured counts as running, including
        /// Cooldown, Starting, Idle and EStop.
        /// </summary>
        [JsonIgnore] public bool IsRunning => DeviceState != MotionDeviceState.Disabled && DeviceState != MotionDeviceState.NotFound && DeviceState != MotionDeviceState.NotConfigured;

        [JsonIgnore]
        public bool IsSuspended
        {
            get => isSuspended;
            set
            {
                if (isSuspended == value)
                {
                    return;
                }

                isSuspended = value;
                RaisePropertyChanged(nameof(IsSuspended));
            }
        }

        [JsonIgnore]
        public bool CalibrateSensor
        {
            get => calibrateSensor;
            private set
            {
                if (calibrateSensor == value)
                {
                    return;
                }

                calibrateSensor = value;
                RaisePropertyChanged(nameof(this.CalibrateSensor));
            }
        }

        [JsonIgnore]
        public bool IsSafetyStopped
        {
            get => isSafetyStopped;
            private set
            {
                if (isSafetyStopped == value)
                {
                    return;
                }

                isSafetyStopped = value;
                RaisePropertyChanged(nameof(this.IsSafetyStopped));
            }
        }


        /// <summary>
        /// Suspension is only accepted while the device is not stopped. A request to suspend a
        /// disabled, idle platform leaves IsSuspended false. Clearing suspension always applies.
        /// </summary>
        public void SetIsSuspended(bool suspended)
        {
            if (suspended)
            {
                IsSuspended = suspended && this.IsNotStopped;
            }
            else
            {
                IsSuspended = suspended;
            }
        }

        [JsonIgnore]
        public BeltAxisBase BeltAxis
        {
            get => beltAxis;
            private set
            {
                if (Equals(beltAxis, value))
                {
                    return;
                }

                beltAxis = value;
                RaisePropertyChanged(nameof(BeltAxis));
            }
        }

        [JsonIgnore]
        public IMotionGeometryItem TractionLossAxis
        {
            get => tractionLossAxis;
            private set
            {
                if (Equals(tractionLossAxis, value))
                {
                    return;
                }

                tractionLossAxis = value;
                RaisePropertyChanged(nameof(TractionLossAxis));
            }
        }

        public SwayAxis SwayAxis
        {
            get => swayAxis;
            private set
            {
                if (Equals(swayAxis, value))
                {
                    return;
                }

                swayAxis = value;
                RaisePropertyChanged(nameof(SwayAxis));
            }
        }

        public SurgeAxis SurgeAxis
        {
            get => surgeAxis;
            private set
            {
                if (Equals(surgeAxis, value))
                {
                    return;
                }

                surgeAxis = value;
                RaisePropertyChanged(nameof(SurgeAxis));
            }
        }



        [JsonIgnore]
        public bool HasTractionLoss
        {
            get => hasTractionLoss;
            private set
            {
                if (hasTractionLoss == value)
                {
                    return;
                }

                hasTractionLoss = value;
                RaisePropertyChanged(nameof(HasTractionLoss));
            }
        }

        [JsonIgnore]
        public bool HasMainAndHaptics
        {
            get => hasMainAndHaptics;
            private set
            {
                if (hasMainAndHaptics == value)
                {
                    return;
                }

                hasMainAndHaptics = value;
                RaisePropertyChanged(nameof(HasMainAndHaptics));
            }
        }

        [JsonIgnore]
        public bool HasPrimaryAndSecondary
        {
            get => hasPrimaryAndSecondary;
            private set
            {
                if (hasPrimaryAndSecondary == value)
                {
                    return;
                }

                hasPrimaryAndSecondary = value;
                RaisePropertyChanged(nameof(this.HasPrimaryAndSecondary));
            }
        }

        public bool HasWind
        {
            get => hasWind;
            private set
            {
                if (hasWind == value)
                {
                    return;
                }

                hasWind = value;
                RaisePropertyChanged(nameof(this.HasWind));
            }
        }

        /// <summary>
        /// Both parts are required. Update disables the device and UpdateDeviceState reports
        /// NotConfigured while either is null.
        /// </summary>
        [JsonIgnore] public bool IsValid => this.Geometry != null && this.Output != null;

        /// <summary>
        /// Serialized under the name "OutputEx". The setter notifies IsValid and calls InitOwners,
        /// so that the new output gets this device as owner.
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
                this.InitOwners();
                RaisePropertyChanged(nameof(this.Output));
            }
        }

        /// <summary>
        /// Read every tick by Update, which allocates or releases each motion compensation
        /// accordingly.
        /// </summary>
        public bool EnableMotionCompensation
        {
            get => enableMotionCompensation;
            set
            {
                if (enableMotionCompensation == value)
                {
                    return;
                }

                enableMotionCompensation = value;
                RaisePropertyChanged(nameof(this.EnableMotionCompensation));
            }
        }



        /// <summary>
        /// Progress from 0 to 1 shown in the UI, computed in UpdateUIData from the cooldown
        /// fraction or the transition progress.
        /// </summary>
        [JsonIgnore]
        public double TransitionPosition
        {
            get => transitionPosition;
            private set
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
        /// While set, Update hands every tick to this callback and skips all motion processing.
        /// Setting it also makes IsBusy true and CanSwitch false.
        /// </summary>
        [JsonIgnore]
        public Action<ITimeData> IdentificationCallback
        {
            get => identificationCallback;
            set
            {
                if (Equals(identificationCallback, value))
                {
                    return;
                }

                identificationCallback = value;
                RaisePropertyChanged(nameof(this.IsBusy));
                RaisePropertyChanged(nameof(CanSwitch));
                RaisePropertyChanged(nameof(this.IdentificationCallback));
            }
        }

        [JsonIgnore]
        public bool ForceSuspend
        {
            get => forceSuspend;
            set
            {
                if (forceSuspend == value)
                {
                    return;
                }

                forceSuspend = value;

                RaisePropertyChanged(nameof(this.IsBusy));
                RaisePropertyChanged(nameof(CanSwitch));

                RaisePropertyChanged(nameof(this.ForceSuspend));
            }
        }

        /// <summary>
        /// True while a forced suspend, an identification callback or an Enable/Disable call is in
        /// progress.
        /// </summary>
        [JsonIgnore] public bool IsBusy => ForceSuspend || IdentificationCallback != null || StartStopInProgress;

        [JsonIgnore] public string MotionDisableButtonText => this.EnableDryRunMode ? "Stop dry run" : "Disable motion";

        [JsonIgnore] public string MotionEnableButtonText => this.EnableDryRunMode ? "Start dry run" : "Enable motion";

        /// <summary>
        /// Switching is only allowed when nothing is busy and motion is disabled.
        /// </summary>
        [JsonIgnore] public bool CanSwitch => !ForceSuspend && IdentificationCallback == null && !StartStopInProgress && !IsEnabled;

        /// <summary>
        /// Set by Enable and Disable for their whole duration, so that overlapping start and stop
        /// requests are ignored.
        /// </summary>
        [JsonIgnore]
        public bool StartStopInProgress
        {
            get => startStopInProgress;
            private set
            {
                if (startStopInProgress == value)
                {
                    return;
                }

                startStopInProgress = value;

                RaisePropertyChanged(nameof(this.IsBusy));
                RaisePropertyChanged(nameof(CanSwitch));

                RaisePropertyChanged(nameof(this.StartStopInProgress));
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Lets the user pick a new geometry while keeping remembered settings for axis types used
        /// before. It replaces both geometries, adds any controllers the new axes force, and then
        /// shows the review dialogs. It returns false when the picker or the preset confirmation is
        /// cancelled, and in that case nothing is changed.
        /// </summary>
        public async Task<bool> ConfigureGeometry(FrameworkElement dialogOwner)
        {
            var geometryPicker = new GeometryPicker();
            geometryPicker.SetCurrentGeometry(GetGeometry(MotionTarget.Primary), GetGeometry(MotionTarget.Secondary));
            ICompositeGeometry newGeometry = null;

            if (await geometryPicker.Show(dialogOwner) != DialogResult.OK)
            {
                return false;
            }

            // The 3D view is closed before the geometry objects it shows are replaced.
            this.MotionDeviceViewsManager.Close3DView();

            // Choosing a preset replaces both the geometry and the controllers, so it asks for
            // confirmation first and then hands over entirely to LoadPreset.
            if (geometryPicker.AccessoriesModel.SelectedPreset != null)
            {
                if (await SHMessageBox.Show("You have selected a preset.\r\n\r\nBoth the geometry and the controllers settings will be replaced.\r\n\r\nAre you sure to want to continue ?", "Preset", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                    DialogResult.Yes)
                {
                    await LoadPreset(geometryPicker.AccessoriesModel.SelectedPreset, dialogOwner);
                    return true;
                }

                return false;
            }

            // allowSettingsReuse is true here, so remembered base-geometry and extra-axis settings
            // are copied into the new objects.
            newGeometry = CreateGeometry(geometryPicker, true);

            ICompositeGeometry secondaryGeometry = CreateSecondaryGeometry(geometryPicker, true);

            SetGeometry(MotionTarget.Primary, newGeometry);
            SetGeometry(MotionTarget.Secondary, secondaryGeometry);
            // Automatic controllers are added to the existing Output. Only the newly created ones
            // are returned, so only those go to review.
            var addedControllers = EnsureAutomaticOutputs(newGeometry, Output, dialogOwner);

            var ra = new ReviewAggregator();
            ra.Add(this.GetGeometry(MotionTarget.Primary));
            ra.Add(this.GetGeometry(MotionTarget.Secondary), true);
            ra.AddOutputs(addedControllers);

            await ra.ReviewSettings(dialogOwner);

            await ShowSuccessMessage();

            return true;
        }

        /// <summary>
        /// Walks every sub-geometry and, for each one that declares a forced output type, adds a
        /// controller of that type if none exists yet. The new controller is tagged with the
        /// geometry class name in AutomaticOrigin. The second loop removes auto-created controllers
        /// whose origin class no longer appears, and leaves controllers with a null AutomaticOrigin
        /// alone. Example: an axis class X forcing type T adds a T tagged "X"; a later geometry
        /// without X drops it.
        /// </summary>
        private List<IMotionOutput> EnsureAutomaticOutputs(IMotionGeometry newGeometry, ControllersAggregatorOutput targetOutput, FrameworkElement dialogOwner)
        {
            var axis = newGeometry.GetAllSubGeometries();

            var result = new List<IMotionOutput>();

            var requiredAutoGeometries = new List<Type>();
            var autoGeometriesClasses = new List<Type>();
            foreach (var geometryItem in axis)
            {
                var forcedType = geometryItem.GetForcedOutputType();

                if (forcedType == null)
                {
                    continue;
                }

                requiredAutoGeometries.Add(forcedType);
                autoGeometriesClasses.Add(geometryItem.GetType());

                if (!targetOutput.HasControllerType(forcedType))
                {
                    // The forced type needs a public parameterless constructor and is expected to
                    // implement IMotionOutput.
                    var output = Activator.CreateInstance(forcedType) as IMotionOutput;

                    targetOutput.AddController(output);
                    output.LoadDefaultSettings();
                    output.AutomaticOrigin = geometryItem.GetType().Name;
                    result.Add(output);
                }
            }

            // Iterates over a copy, because controllers are removed from AggregatedOutputs inside
            // the loop.
            foreach (var output in targetOutput.AggregatedOutputs.ToList())
            {
                if (output.Output.AutomaticOrigin != null)
                {
                    // Origins are matched by simple class name only, so two geometry classes with
                    // the same name in different namespaces would share automatic controllers.
                    if (!autoGeometriesClasses.Any(i => i.Name == output.Output.AutomaticOrigin))
                    {
                        targetOutput.AggregatedOutputs.Remove(output);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Full reconfiguration: it first disables motion, then picks a geometry and, if any part
        /// needs one, a controller set. Remembered settings are not reused here, and the output is
        /// always rebuilt from the picker. A preset selection skips all of this and loads the
        /// preset without the confirmation asked for in ConfigureGeometry.
        /// </summary>
        public async Task<bool> ConfigureKinds(FrameworkElement dialogOwner)
        {
            await Disable(dialogOwner);
            var outputPicker = new OutputPicker { AllowMultipleControllers = true };
            outputPicker.SetCurrentOutput(Output);

            var geometryPicker = new GeometryPicker();
            geometryPicker.SetCurrentGeometry(GetGeometry(MotionTarget.Primary), GetGeometry(MotionTarget.Secondary));
            ICompositeGeometry newGeometry = null;

            if (await geometryPicker.Show(dialogOwner) != DialogResult.OK)
            {
                return false;
            }

            if (geometryPicker.AccessoriesModel.SelectedPreset != null)
            {
                await this.LoadPreset(geometryPicker.AccessoriesModel.SelectedPreset, dialogOwner);
                return true;
            }

            // This first instance is only used to ask whether the base geometry or any extra axis
            // needs a controller; the controller dialog is shown only in that case.
            newGeometry = CreateGeometry(geometryPicker, false);

            if (newGeometry.BaseGeometry.RequiresController() || newGeometry.ExtraAxis.Any(i => i.RequiresController()))
            {
                if (await outputPicker.OpenDialog(dialogOwner) != DialogResult.OK)
                {
                    return false;
                }
            }

            // The geometry is created again after the controller dialog. Each CreateGeometry call
            // also records the current primary geometry in PastGeometries.
            newGeometry = CreateGeometry(geometryPicker, false);

            ICompositeGeometry secondaryGeometry = CreateSecondaryGeometry(geometryPicker, false);

            // CreateOutput always returns an aggregator, which is empty when nothing was picked.
            var newOutput = CreateOutput(outputPicker, newGeometry);

            if (newOutput != null)
            {
                newOutput.ResetSetupWarnings();
            }

            // Automatic controllers are added to the new aggregator before it is assigned, so the
            // Output setter's InitOwners sees the complete set.
            EnsureAutomaticOutputs(newGeometry, newOutput, dialogOwner);

            // Output is assigned before the geometries; each of these assignments triggers its own
            // InitOwners pass.
            Output = newOutput;

            SetGeometry(MotionTarget.Primary, newGeometry);
            SetGeometry(MotionTarget.Secondary, secondaryGeometry);

            var ra = new ReviewAggregator();
            ra.Add(newGeometry);
            ra.Add(secondaryGeometry, true);
            ra.AddOutputs(newOutput);

            await ra.ReviewSettings(dialogOwner);

            await ShowSuccessMessage();

            return true;
        }

        /// <summary>
        /// Applies a hardware preset. Geometry and extra axes are stamped with the preset name, so
        /// StorePastSettings will not remember the preset base geometry as user settings. Each
        /// controller gets a new id and the preset source file, and a custom name filled in from
        /// its pattern. For example, the pattern "{Brand} {Name}" with brand B and name N gives "B
        /// N". Everything is then sent to review.
        /// </summary>
        private async Task LoadPreset(MotionHardwarePreset selectedPreset, FrameworkElement dialogOwner)
        {
            var presetOutput = selectedPreset.GetSettings();

            presetOutput.Geometry.BaseGeometry.SettingsBase.PresetSource = selectedPreset.PresetName;

            foreach (var axis in presetOutput.Geometry.ExtraAxis)
            {
                axis.SettingsBase.PresetSource = selectedPreset.PresetName;
            }

            this.SetGeometry(MotionTarget.Primary, presetOutput.Geometry);
            this.SetGeometry(MotionTarget.Secondary, presetOutput.SecondaryGeometry);

            // The preset output is expected to be an aggregator; its controllers are adjusted
            // before the whole set is wrapped and assigned below.
            foreach (var output in (presetOutput.Output as ControllersAggregatorOutput).AggregatedOutputs)
            {
                output.Output.ResetId();
                output.Output.SettingsBase.PresetSource = selectedPreset.SourceFile;

                if (!string.IsNullOrEmpty(output.Output.CustomNamePattern))
                {
                    output.Output.CustomName = output.Output.CustomNamePattern.Replace("{Brand}", selectedPreset.Brand).Replace("{Name}", selectedPreset.Name);
                }
            }

            Output = presetOutput.Output.ToAggregated();

            var ra = new ReviewAggregator();

            ra.Add(GetGeometry(MotionTarget.Primary));
            ra.Add(GetGeometry(MotionTarget.Secondary), true);

            foreach (var output in Output.AggregatedOutputs)
            {
                ra.Add(output.Output);
            }

            await ra.ReviewSettings(dialogOwner);
        }

        /// <summary>
        /// Collects the picked controllers: the list in multi-controller mode, otherwise the single
        /// pick if any. A lone controller imported from a motion output file tries to load a
        /// default mapping for the geometry's output axes. Every controller gets a fresh OutputId
        /// and is placed in a new aggregator owned by this device. An empty pick yields an empty
        /// aggregator, not null.
        /// </summary>
        private ControllersAggregatorOutput CreateOutput(OutputPicker outputPicker, ICompositeGeometry newGeometry)
        {
            IList<IMotionOutput> newOutputs = new List<IMotionOutput>();

            if (outputPicker.UseMultipleControllers)
            {
                newOutputs.AddAll(outputPicker.SelectedOutputs);
            }
            else
            {
                if (outputPicker.SelectedOutput != null)
                {
                    newOutputs.Add(outputPicker.SelectedOutput);
                }
            }

            if (newOutputs.Count == 1)
            {
                if (newOutputs[0].ImportType == IMotionOutputImportType.MotionOutputFile)
                {
                    newOutputs[0].TryLoadDefaultMapping(newGeometry.GetOutputAxis(), newGeometry);
                }
            }

            ControllersAggregatorOutput resultOutput = new ControllersAggregatorOutput();

            foreach (var output in newOutputs)
            {
                output.OutputId = Guid.NewGuid();
                resultOutput.AddController(output);
            }

            resultOutput.MotionDevice = this;

            return resultOutput;
        }

        private static async Task ShowSuccessMessage()
        {
            await SHMessageBox.Show("Configuration applied, please make sure to review the Geometry and controller settings before taking your first ride !");
        }

        /// <summary>
        /// Records the current secondary geometry's settings. It builds a two-DOF linear seat-mover
        /// geometry only when a seat mover was chosen and the selection is not add-ons only.
        /// Otherwise it returns null, which removes the secondary geometry when the caller assigns
        /// it.
        /// </summary>
        private ICompositeGeometry CreateSecondaryGeometry(GeometryPicker geometryPicker, bool allowSettingsReuse)
        {
            ICompositeGeometry newSecondaryGeometry = null;

            var currentGeometry = GetGeometry(MotionTarget.Secondary);
            StorePastSettings(allowSettingsReuse,currentGeometry,PastSecondaryGeometries,PastSecondaryAxis);

            if (geometryPicker.AccessoriesModel.HasSeatMover && !geometryPicker.AccessoriesModel.OnlyAddOns)
            {
                newSecondaryGeometry = new GenericGeometry2Dof2Linear();
                
                RestorePastSettings(allowSettingsReuse, newSecondaryGeometry, PastSecondaryGeometries, PastSecondaryAxis);
            }


            return newSecondaryGeometry;
        }

        /// <summary>
        /// The base geometry is always remembered, under its type name, unless it came from a
        /// preset. Extra axes are remembered, under type name plus VariantName, only when reuse is
        /// allowed. Later entries overwrite earlier ones with the same key.
        /// </summary>
        private static void StorePastSettings(bool allowSettingsReuse, ICompositeGeometry currentGeometry, Dictionary<string, IMotionGeometry> pastGeometries, Dictionary<string, IMotionGeometryItem> pastAxis)
        {
            if (currentGeometry != null)
            {
                if (currentGeometry is ICompositeGeometry cc)
                {
                    if (cc.BaseGeometry.SettingsBase.PresetSource == null)
                    {
                        pastGeometries[cc.BaseGeometry.GetType().Name] = cc.BaseGeometry;
                    }

                    foreach (var axis in cc.ExtraAxis)
                    {
                        if (allowSettingsReuse)
                        {
                            pastAxis[axis.GetType().Name + axis.VariantName] = axis;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An imported geometry is used as it is, and no remembered settings are applied to it.
        /// Otherwise it builds a null base geometry for add-ons only, or an instance of the picked
        /// type. Generic composites also receive the axes built from the accessories selection
        /// before remembered settings are restored. Setup warnings are reset on the result in every
        /// case.
        /// </summary>
        private ICompositeGeometry CreateGeometry(GeometryPicker geometryPicker, bool allowSettingsReuse)
        {
            ICompositeGeometry newGeometry;

            var currentGeometry = GetGeometry(MotionTarget.Primary);
            StorePastSettings(allowSettingsReuse, currentGeometry, this.PastGeometries, PastAxis);


            if (geometryPicker.GeometryImportResult != null)
            {
                newGeometry = geometryPicker.GeometryImportResult;
            }
            else
            {
                if (geometryPicker.AccessoriesModel.OnlyAddOns)
                {
                    newGeometry = new GenericGeometryNull();
                }
                else
                {
                    // GeometryType needs a public parameterless constructor and must implement
                    // ICompositeGeometry, otherwise the cast throws.
                    newGeometry = (ICompositeGeometry)Activator.CreateInstance(geometryPicker.GeometryType);
                }

                if (newGeometry is IGenericCompositeGeometry genericCompositeGeometry)
                {
                    genericCompositeGeometry.Axis.AddAll(geometryPicker.AccessoriesModel.CreateAxis());
                }

                RestorePastSettings(allowSettingsReuse, newGeometry, PastGeometries, PastAxis);
            }

            if (newGeometry != null)
            {
                ((IMotionGeometryItem)newGeometry).ResetSetupWarnings();
            }

            return newGeometry;
        }

        /// <summary>
        /// Looks up the remembered base geometry for the new base type. It then stores the new base
        /// object under that key, so the dictionary refers to the live instance from now on.
        /// Remembered values are copied into the base geometry and into each extra axis with a
        /// matching type-and-variant key only when reuse is allowed.
        /// </summary>
        private void RestorePastSettings(bool allowSettingsReuse, ICompositeGeometry newGeometry, Dictionary<string, IMotionGeometry> pastGeometries, Dictionary<string, IMotionGeometryItem> pastAxis)
        {
            if (newGeometry is ICompositeGeometry gc)
            {
                var pastBaseGeometry = pastGeometries.GetValueOrDefault(gc.BaseGeometry.GetType().Name);

                pastGeometries[gc.BaseGeometry.GetType().Name] = gc.BaseGeometry;

                if (allowSettingsReuse)
                {
                    Fill(gc.BaseGeometry, pastBaseGeometry);
                }

                foreach (var axis in gc.ExtraAxis)
                {
                    var pastExtraAxis = pastAxis.GetValueOrDefault(axis.GetType().Name + axis.VariantName);

                    if (pastExtraAxis != null && allowSettingsReuse)
                    {
                        Fill(axis, pastExtraAxis);
                    }
                }
            }
            else
            {
                var past = pastGeometries.GetValueOrDefault(newGeometry.GetType().Name);

                Fill(newGeometry, past);
            }
        }

        /// <summary>
        /// Effect availability is refreshed for the profile about to become active, before it is
        /// used.
        /// </summary>
        protected override void OnProfileActivating(MotionEffectsProfile newProfile)
        {
            this.UpdateEffectsAvailability(newProfile);
        }

        /// <summary>
        /// Copies settings by serializing the source to JSON and populating the target. Only
        /// JSON-visible members are copied, and the two objects stay separate. A null source leaves
        /// the target unchanged.
        /// </summary>
        private void Fill(object target, object source)
        {
            if (source != null)
            {
                JToken.FromObject(source).Populate(target);
            }
        }

        /// <summary>
        /// Runs ConfigureKinds first when geometry or output is missing, and stops if that is
        /// cancelled. It then opens the controller settings dialog and saves the plugin settings
        /// after the dialog closes.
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

            await new OutputSettingsDialogV2 { Settings = this.MotionPluginSettings }.ShowDialogWindowAsync(dialogOwner,
                    new SHDialogContentBase.WindowOptions { DialogOptions = DialogOptions.ImmediateUI | DialogOptions.ResizeSizeToContent | DialogOptions.HideMinimizeMaximizeButtons, WindowStartWidth = 1540, WindowStartHeight = 9999 });

            PluginManager.Instance?.GetPlugin<MotionPlugin>()?.SaveSettings();
        }

        /// <summary>
        /// One entry of the effect catalog: the effect type, whether a newly added instance starts
        /// enabled, and the game family it is limited to (None means every family).
        /// </summary>
        public class AvailableEffect
        {
            public AvailableEffect(Type type, bool preEnabled = false, GameFamily targetFamily = GameFamily.None)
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
        /// The output is initialized before the base profile initialization; the wind adapter is
        /// initialized after it.
        /// </summary>
        public override void Init()
        {
            Output?.Init();
            base.Init();
            WindMotionAdapter.Init(PluginManager.Instance);
        }

        /// <summary>
        /// Rebuilds everything derived from the current geometry and output. It sets
        /// back-references, points each stroke override at the base geometry settings (null when
        /// they do not implement IActuatorStroke), and recomputes the belt, traction loss, sway,
        /// surge and wind properties from the primary extra axes. It then raises geometry change
        /// notifications and refreshes the wind adapter and the 3D view. It tolerates missing
        /// geometries, because every lookup is null-conditional.
        /// </summary>
        public void InitOwners()
        {
            if (Output != null)
            {
                Output.MotionDevice = this;
            }

            GeometryAggregator.SetMotionDevice(this);

            CurrentProfile?.UpdateCurrentPlatform(this);

            if (CurrentProfile != null)
            {
                CurrentProfile.ProfileSettings.GetActuatorStrokeLimitAndOffsetOverride(MotionTarget.Primary)
                    .Geometry = GetGeometry(MotionTarget.Primary)?.BaseGeometry?.SettingsBase as IActuatorStroke;
                CurrentProfile.ProfileSettings.GetActuatorStrokeLimitAndOffsetOverride(MotionTarget.Secondary).Geometry =
                    GetGeometry(MotionTarget.Secondary)?.BaseGeometry?.SettingsBase as IActuatorStroke;
            }

            BeltAxis = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<BeltAxisBase>().FirstOrDefault();
            // Comparing with true turns the null from a missing geometry into false.
            HasTractionLoss = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<ITractionLossAxis>().Any() == true;
            TractionLossAxis = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<ITractionLossAxis>().FirstOrDefault();
            SwayAxis = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<SwayAxis>().FirstOrDefault();
            SurgeAxis = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<SurgeAxis>().FirstOrDefault();
            // Only a NullGeometry base makes this false; with no primary geometry at all, the
            // is-test fails and the result is true.
            HasMainAndHaptics = !(GetGeometry(MotionTarget.Primary)?.BaseGeometry is NullGeometry);
            HasPrimaryAndSecondary = GetGeometry(MotionTarget.Secondary) != null;
            HasWind = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<WindAxisBase>().FirstOrDefault() != null;

            // Each wind channel is shown only if the first wind axis reads the matching input
            // motion axis; without a wind axis all three become false.
            WindMotionAdapter.Settings.ShowLeft = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<WindAxisBase>().FirstOrDefault()?.GetInputMotionAxis(true, true).Any(i => i == MotionAxis.ExtraWindLeftPercent) == true;
            WindMotionAdapter.Settings.ShowCenter = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<WindAxisBase>().FirstOrDefault()?.GetInputMotionAxis(true, true).Any(i => i == MotionAxis.ExtraWindCenterPercent) == true;
            WindMotionAdapter.Settings.ShowRight = GetGeometry(MotionTarget.Primary)?.ExtraAxis?.OfType<WindAxisBase>().FirstOrDefault()?.GetInputMotionAxis(true, true).Any(i => i == MotionAxis.ExtraWindRightPercent) == true;
            RaiseGeometryChanged();
            WindMotionAdapter.Init(PluginManager.Instance);

            this.MotionDeviceViewsManager.Update3DView();
        }

        /// <summary>
        /// Raises OnGeometryChanged, then tells every profile of every game family that the
        /// geometry changed.
        /// </summary>
        internal void RaiseGeometryChanged()
        {
            OnGeometryChanged?.Invoke(this, EventArgs.Empty);

            foreach (var profileFamily in this.PerFamilyProfiles)
            {
                foreach (var profile in profileFamily.Profiles)
                {
                    profile.RaiseGeometryUpdated();
                    UpdateEffectsAvailability();
                }
            }
        }

        /// <summary>
        /// Profile defaults come from the current game's target family before the base defaults are
        /// applied.
        /// </summary>
        public override void SetProfileDefaults(MotionEffectsProfile p)
        {
            p.SetProfileDefaults(this.GetCurrentGameTargetFamily());
            base.SetProfileDefaults(p);
        }

        /// <summary>
        /// Brings a profile's effect list in line with the catalog for its game family. Missing
        /// types are added with their PreEnabled state and family defaults. Types not in the
        /// filtered catalog are removed, every effect is initialized, and the list is sorted into
        /// catalog order. For example, an aircraft profile keeps PitchRateEffect, while a racing
        /// profile loses it.
        /// </summary>
        public override void InitProfile(MotionEffectsProfile p)
        {
            var effectsTypes = GetEffectsTypes(p.TargetGameFamily);

            foreach (var effectType in effectsTypes)
            {
                AddIfMissing(p, effectType, () => (IMotionEffect)Activator.CreateInstance(effectType.Type));
            }

            // Iterates over a copy, because effects are removed from the profile inside the loop.
            foreach (var effect in p.Effects.ToList())
            {
                if (!effectsTypes.Any(i => i.Type == effect.GetType()))
                {
                    p.Effects.Remove(effect);
                }
            }

            foreach (var effect in p.Effects)
            {
                effect.Init();
            }

            Sort(p, effectsTypes.Select(i => i.Type).ToList());
            p.CheckRevisionsUndo();
        }

        /// <summary>
        /// Catalog of all motion effect types. Its order is the display order applied by Sort.
        /// GameFamily.None returns every entry; any other family returns entries for that family
        /// plus those with no family. For example, Racing includes RumbleStripsEffect and excludes
        /// PitchRateEffect.
        /// </summary>
        internal static List<AvailableEffect> GetEffectsTypes(GameFamily gameFamily = GameFamily.None)
        {
            return new List<AvailableEffect>
            {
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.PitchEffect), true),
                new AvailableEffect(typeof(SecondaryPitchEffect), true),
                new AvailableEffect(typeof(PitchRateEffect), true, GameFamily.AircraftSim),

                new AvailableEffect(typeof(SecondaryPitchRateEffect), true, GameFamily.AircraftSim),


                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.RollEffect), true),
                new AvailableEffect(typeof(SecondaryRollEffect), true),
                new AvailableEffect(typeof(RollRateEffect), true, GameFamily.AircraftSim),
                new AvailableEffect(typeof(SecondaryRollRateEffect), true, GameFamily.AircraftSim),

                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.SurgeEffect), true),
                new AvailableEffect(typeof(Surge6DofsEffect), true),
                new AvailableEffect(typeof(SecondarySurgeEffect), true),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.SwayEffect), true),
                new AvailableEffect(typeof(Sway6DofsEffect), true),
                new AvailableEffect(typeof(SecondarySwayEffect), true),
                new AvailableEffect(typeof(HeaveEffect), true),
                new AvailableEffect(typeof(SecondaryHeaveEffect), true),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.Yaw6DofsEffect), true),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.TractionLossEffect)),
                new AvailableEffect(typeof(TractionLoss6DofsEffect)),
                new AvailableEffect(typeof(SecondaryTractionLossEffect)),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.SuspensionEffect)),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.TractionLossHapticsEffect)),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.WingsLoadHapticsEffect), false, GameFamily.AircraftSim),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.FlightTouchdownHapticsEffect), false, GameFamily.AircraftSim),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.RumbleStripsEffect), false, GameFamily.Racing),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.EngineEffect)),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.GearChangeEffect), false, GameFamily.Racing),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.ABSEffect), false, GameFamily.Racing),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.ExtraAxisHeaveEffect), true),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.ExtraAxisSwayEffect), true),
                new AvailableEffect(typeof(SimHub.Plugins.Motion.Effects.Implementations.ExtraAxisSurgeEffect), true),
                new AvailableEffect(typeof(ExtraAxisSurgeSecondaryEffect), true),
                new AvailableEffect(typeof(ExtraAxisTractionLossEffect), true),
                new AvailableEffect(typeof(ExtraAxisTractionLossSwayEffect), true),
                new AvailableEffect(typeof(ExtraAxisTractionLossYawEffect)),
                new AvailableEffect(typeof(ExtraAxisFrontRearTractionLossEffect), true),
                new AvailableEffect(typeof(ExtraAxisFrontRearTractionLossSwayEffect), true),
                new AvailableEffect(typeof(ExtraAxisFrontRearTractionLossYawEffect), true),
                new AvailableEffect(typeof(ExtraAxisBeltSurgeEffect), true),
                new AvailableEffect(typeof(ExtraAxisBeltSwayEffect), true),
                new AvailableEffect(typeof(ExtraAxisBeltSingleSwayEffect), true),
                new AvailableEffect(typeof(ExtraAxisBeltHeaveEffect), true),
                new AvailableEffect(typeof(AudioEffect)),
            }.Where(i => gameFamily == GameFamily.None || i.TargetFamily == gameFamily || i.TargetFamily == GameFamily.None).ToList();
        }

        /// <summary>
        /// Only acts when enabled and no start or stop is already running. Clearing IsEnabled lets
        /// Update perform the ramp-down on its own thread. This method polls every 10 ms until the
        /// output is neither connected nor failed, gives up after 20 s with an error log, and
        /// always waits a further 500 ms before clearing StartStopInProgress.
        /// </summary>
        public async Task Disable(FrameworkElement ui = null)
        {
            if (IsEnabled && !StartStopInProgress)
            {
                StartStopInProgress = true;
                try
                {
                    var start = DateTime.UtcNow;
                    IsEnabled = false;

                    while (Output.IsConnected || Output.IsFailed)
                    {
                        await Task.Delay(10);

                        if ((DateTime.UtcNow - start).TotalSeconds > 20)
                        {
                            SimHub.Motion.MotionLogging.Current.Error("Motion : Disabling output took too long, stopping it now.");
                            break;
                        }
                    }
                }
                finally
                {
                    // Keeps the start and stop buttons blocked for half a second after the output
                    // has gone down.
                    await Task.Delay(500);
                    StartStopInProgress = false;
                }
            }
        }

        /// <summary>
        /// Marks the welcome layer dismissed, applies output and profile settings, and aborts if
        /// configuration errors are shown; the finally block still clears the busy flag. Otherwise
        /// it rearms the output after any failure, sets IsEnabled, and polls every 10 ms until the
        /// output connects or fails, with a 20 s limit. Nothing is enabled when Output is null.
        /// </summary>
        public async Task Enable(FrameworkElement ui = null)
        {
            if (!IsEnabled)
            {

                this.MotionPluginSettings.WelcomeLayerDismissed = true;

                if (!StartStopInProgress)
                {
                    try
                    {
                        StartStopInProgress = true;

                        Output?.ApplySettings();

                        this.CurrentProfile.ApplySettings();

                        if (Output != null)
                        {
                            if (await Output.CheckAndShowConfigurationErrors(ui, false, true))
                            {
                                return;
                            }

                            Output?.RearmAfterFailure();
                            IsEnabled = true;
                            var start = DateTime.UtcNow;

                            while (true)
                            {
                                await Task.Delay(10);

                                if (Output.IsConnected || Output.IsFailed)
                                {
                                    break;
                                }

                                if ((DateTime.UtcNow - start).TotalSeconds > 20)
                                {
                                    SimHub.Motion.MotionLogging.Current.Error("Motion : Enabling output took too long.");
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
            }
        }

        /// <summary>
        /// Sets disposing so the next ticks ramp down and close the output. It then blocks the
        /// calling thread, polling every 5 ms with no timeout, until the output reports no
        /// connection state.
        /// </summary>
        internal void Stop()
        {
            disposing = true;
            if (Output != null)
            {
                while (Output.ConnectionState != OutputConnectionState.None)
                {
                    Thread.Sleep(5);
                }
            }
        }

    
        /// <summary>
        /// Effect availability is refreshed for the new game before the base handler runs.
        /// </summary>
        protected override void OnCurrentGameChanged()
        {
            UpdateEffectsAvailability();
            base.OnCurrentGameChanged();
        }

        internal void UpdateEffectsAvailability()
        {
            var profile = this.CurrentProfile;

            UpdateEffectsAvailability(profile);
        }

        /// <summary>
        /// Reads the running game's feedback capabilities and passes them to the profile and to
        /// every effect, together with the current game. It then refreshes the sanitizer flag, the
        /// platform link and the stroke overrides. A null profile is ignored.
        /// </summary>
        private void UpdateEffectsAvailability(MotionEffectsProfile profile)
        {
            if (profile != null)
            {
                var caps = PluginManager.Instance.GameManager.GetFeedbackCapabilities();
                profile.FeedbackCapabilities = caps;
                foreach (var effect in profile.Effects)
                {
                    effect.UpdateAvailability(caps);
                    effect.CurrentGame = this.CurrentGameManager;
                }

                profile.ProfileSettings.CanSanitizeMotionValues = caps.UseGimbleLockSanitizer;

                profile?.UpdateCurrentPlatform(this);

                profile.ProfileSettings.GetActuatorStrokeLimitAndOffsetOverride(MotionTarget.Primary).Geometry =
                    this.GetGeometry(MotionTarget.Primary)?.BaseGeometry?.SettingsBase as IActuatorStroke;
                profile.ProfileSettings.GetActuatorStrokeLimitAndOffsetOverride(MotionTarget.Secondary).Geometry =
                    this.GetGeometry(MotionTarget.Secondary)?.BaseGeometry?.SettingsBase as IActuatorStroke;
            }
        }

        /// <summary>
        /// Called every tick while ramping to a parked pose. The target is an empty Suspended state
        /// in the BeforePark phase; when not exiting, it keeps the current wind values so fans
        /// follow during idle or calibration. Once the ramp has ended or the pose matches, and the
        /// geometry reports it can park, a timer starts. After zeroWaitMs of continuous parking,
        /// onOver runs once. With 10 ms ticks and 500 ms, that is about fifty ticks after parking.
        /// </summary>
        private void UpdateTransitionToZero(TimeData lastDt, Action onOver, IMotionInputData motionInputData, bool exit, int zeroWaitMs = 500)
        {
            var idle = new GroupedMotionState
            {
                StateKind = "Suspended",
                Phase = Phase.BeforePark
            };

            if (!exit && HasWind)
            {
                idle.PrimaryState.ExtraWindCenterPercent = WindMotionAdapter.Settings.OutputStatus.Center;
                idle.PrimaryState.ExtraWindLeftPercent = WindMotionAdapter.Settings.OutputStatus.Left;
                idle.PrimaryState.ExtraWindRightPercent = WindMotionAdapter.Settings.OutputStatus.Right;
            }

            var state = StateTransition.DoTransition(lastDt, idle);
            LastState = state;
            // Empty input data is passed so live telemetry cannot move the geometry while it
            // parks.
            var geometryResult = this.GeometryAggregator.UpdateCore(lastDt, state, new MotionInputData());
            Output.Update(geometryResult);
            LastCompositeGeometryResult = geometryResult;

            // Motion compensation is computed with roll during these parking ramps; the live path
            // in Update passes false.
            var calculateWithRoll = true;

            for (int i = 0; i < MotionCompensations.Length; i++)
            {
                var motionCompensation = MotionCompensations[i];

                motionCompensation.Update(
                    geometryResult,
                    this.GetGeometry(MotionTarget.Primary).MotionCompensationSettings,
                    this.GetGeometry(MotionTarget.Secondary)?.MotionCompensationSettings ?? new SixDofsMotionCompensationSettings(),
                    this.GetActiveMotionCompensationFilterSettings(),
                    this.MotionCompensationOverride,
                    this.WitMotionManager.GetSensorValues(),
                    calculateWithRoll,
                    this.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.IsContinuousYawEnabled() ?? false);
            }

            // The parking check only starts once the blend has finished or the blended positions
            // already equal the target.
            if (!StateTransition.InTransition || state.ArePositionsEquals(idle, exit))
            {
                if (this.GeometryAggregator.IsReadyForPark(idle))
                {
                    if (!isZeroSince.HasValue)
                    {
                        isZeroSince = DateTime.UtcNow;
                    }

                    if ((DateTime.UtcNow - isZeroSince.Value).TotalMilliseconds > zeroWaitMs)
                    {
                        onOver?.Invoke();
                        isZeroSince = null;
                        return;
                    }

                    return;
                }                
                
            }
            // Any tick that is not parked restarts the wait, so onOver only fires after an
            // unbroken parked period.
            isZeroSince = null;

        }

        /// <summary>
        /// Uses the global filter settings unless separate settings are enabled; then it uses the
        /// OpenXR settings when those are active, and otherwise the OpenVR settings.
        /// </summary>
        internal MotionCompensationFilterSettings GetActiveMotionCompensationFilterSettings()
        {

            if (!this.GlobalMotionCompensationFilterSettings.UseSeparateSettings)
            {
                return this.GlobalMotionCompensationFilterSettings.GlobalSettings;
            }

            if (this.GlobalMotionCompensationFilterSettings.OpenXRSettings.IsActive)
            {
                return this.GlobalMotionCompensationFilterSettings.OpenXRSettings;
            }

            return this.GlobalMotionCompensationFilterSettings.OpenVRSettings;
        }

        /// <summary>
        /// Start of the current parked period, shared by all UpdateTransitionToZero callers; null
        /// while not parked.
        /// </summary>
        private DateTime? isZeroSince;

        /// <summary>
        /// Per-tick entry point. Its order matters. An inactive device releases resources and
        /// returns. Identification, invalid configuration and the shutdown ramp each end the tick
        /// early. With motion enabled, idle and calibration ramps are handled before the live path.
        /// The live path then processes effects, applies overrides, starts the output if needed,
        /// and sends the geometry result. The finally block keeps LastState for the next tick's
        /// state-kind comparison.
        /// </summary>
        internal void Update(TimeData lastDt, MotionInputDataSnapshot currentMotionInputData)
        {
            GroupedMotionState currentState = null;

            // Inactive devices release both motion compensations, stop the sensor and reset
            // detection, without touching the output.
            if (!IsActive)
            {
                this.GlobalMotionCompensationFilterSettings.ResetDetection();
                this.WitMotionManager.Stop();

                for (int i = 0; i < MotionCompensations.Length; i++)
                {
                    var motionCompensation = MotionCompensations[i];

                    motionCompensation.Allocate(false);
                }

                return;
            }

            try
            {
                // While the welcome layer is shown, motion is forced off. If the output is still
                // connected, the tick falls through so that the shutdown ramp below can run.
                if (this.MotionPluginSettings.ShowLayer)
                {
                    IsEnabled = false;

                    if (Output?.IsConnected == false)
                    {
                        return;
                    }
                }

                // Identification takes the whole tick, so no motion state is computed and
                // LastState is left as it was.
                if (IdentificationCallback != null)
                {
                    IdentificationCallback(lastDt);
                    return;
                }

                if (!IsValid)
                {
                    IsEnabled = false;
                    return;
                }


                // mCGuesser is advanced every tick, and its CurrentActive value selects which
                // motion compensation the filter settings treat as current.
                mCGuesser.Try(lastDt);
                this.GlobalMotionCompensationFilterSettings.SetCurrentMC(mCGuesser.CurrentActive);

                for (int i = 0; i < MotionCompensations.Length; i++)
                {
                    var motionCompensation = MotionCompensations[i];

                    // Both motion compensations are allocated or released every tick to follow
                    // EnableMotionCompensation.
                    motionCompensation.Allocate(this.EnableMotionCompensation);
                }

                this.WitMotionManager.Initialize(lastDt);

                StateTransition.IsContinuousYaw = this.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.IsContinuousYawEnabled() ?? false;

                // Shutdown branch for disposing, disabled or already ending. It only acts while
                // the output is started; otherwise the tick continues, and with IsEnabled false
                // nothing further runs.
                if (disposing || !IsEnabled || isEndingOutput)
                {
                    if (Output.IsStarted)
                    {
                        // An idling platform is already at the zero pose, so the output is closed
                        // at once without a ramp.
                        if (isIdling == true)
                        {
                            CloseOutput();
                            IsSuspended = false;
                            return;
                        }

                        // The 2000 ms ramp is started only on the first shutdown tick; later ticks
                        // just keep following it.
                        if (!isEndingOutput)
                        {
                            StateTransition.StartTransition(lastDt, 2000, 0, false);
                            isEndingOutput = true;
                        }

                        // When parked, the output is closed, simulated states are disabled and the
                        // transitions debug window is closed on the UI thread.
                        UpdateTransitionToZero(lastDt, () =>
                        {
                            CloseOutput();
                            IsSuspended = false;
                            this.IdleManager.ResetLastActivity();

                            SimulatedMotionStateAggregator.Disable();
                            RemoteSimulatedMotionStateAggregator.Disable();

                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                this.CrashEffectResultTransitionDebug?.Close();
                            });
                        }, currentMotionInputData, true);
                        return;
                    }
                }

                if (IsEnabled)
                {
                    // A calibration request, from CalibrateSensor or one already latched, is kept
                    // only while the sensor is connected. CalibrateSensor itself is consumed on
                    // this tick.
                    GoToSensorCalibration = (GoToSensorCalibration || CalibrateSensor) && this.WitMotionManager.IsConnected;
                    if (CalibrateSensor)
                    {
                        CalibrateSensor = false;
                    }

                    var newIsIdle = this.IdleManager.ShouldBeIdling(this, currentMotionInputData, ForceSuspend, GoToSensorCalibration);
                    GoInIdleMode = newIsIdle;

                    // Idle handling only applies to a started output; otherwise the tick continues
                    // and StartOutput runs below.
                    if (newIsIdle && Output.IsStarted)
                    {
                        // When isIdling is true or still null, as right after StartOutput, the
                        // platform is treated as already idle. It is marked idle without a ramp,
                        // and only a keep-alive is sent. The log line appears only on entering
                        // this state.
                        if (newIsIdle && isIdling != false)
                        {
                            if (isIdling != true)
                            {
                                SimHub.Motion.MotionLogging.Current.Info("Motion : Idle mode active");
                            }

                            isIdling = true;


                            // With wind, the last state is reused with current fan values, so fans
                            // keep following the adapter while the platform holds still.
                            if (HasWind)
                            {
                                currentState = LastState.Clone();

                                currentState.PrimaryState.ExtraWindCenterPercent = WindMotionAdapter.Settings.OutputStatus.Center;
                                currentState.PrimaryState.ExtraWindLeftPercent = WindMotionAdapter.Settings.OutputStatus.Left;
                                currentState.PrimaryState.ExtraWindRightPercent = WindMotionAdapter.Settings.OutputStatus.Right;

                                var geometryResult = this.GeometryAggregator.UpdateCore(lastDt, currentState, new MotionInputData());
                                LastCompositeGeometryResult = geometryResult;
                            }

                            Output.KeepAlive(LastCompositeGeometryResult);
                            return;
                        }

                        // Otherwise a 2000 ms ramp to the parked pose is started once; onOver
                        // marks idle and resets the transition.
                        if (!isGoingToIdle)
                        {
                            SimHub.Motion.MotionLogging.Current.Info("Motion : Going to idle mode");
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

                    // Leaving idle, or aborting a ramp towards it, restarts motion through the
                    // start transition including the after-connect grace delay.
                    if (!newIsIdle)
                    {
                        if (isIdling == true || isGoingToIdle)
                        {
                            if (isIdling == true)
                            {
                                SimHub.Motion.MotionLogging.Current.Info("Motion : Exiting Idle mode");
                            }

                            IdleOrOffToStartTransition(lastDt);
                            isGoingToIdle = false;
                            isIdling = false;
                        }

                    }

                    // Calibration only runs once the output is started and accepting live data.
                    if (GoToSensorCalibration && Output.IsStarted && Output.IsReadyForLiveMotionData())
                    {
                        // A request arriving while isCalibrating is not false is cleared without
                        // calibrating, and isCalibrating becomes false. A later request then takes
                        // the ramp path below.
                        if (GoToSensorCalibration && isCalibrating != false)
                        {
                            isCalibrating = false;
                            GoToSensorCalibration = false;
                            this.IdleManager.ResetLastActivity();
                            return;
                        }

                        if (!isGoingToCalibration)
                        {
                            SimHub.Motion.MotionLogging.Current.Info("Motion : Going to sensor calibration mode");
                            StateTransition.StartTransition(lastDt, 2000, 0, false);
                            isGoingToCalibration = true;
                        }

                        // The platform ramps to zero and must stay parked for 800 ms before the
                        // sensor calibration is triggered.
                        UpdateTransitionToZero(lastDt, () =>
                        {
                            GoToSensorCalibration = false;
                            isCalibrating = true;

                            SimHub.Motion.MotionLogging.Current.Info("Motion : Calibrating sensor");
                            this.WitMotionManager.Calibrate();
                            StateTransition.Reset();

                            isGoingToCalibration = false;
                        }, currentMotionInputData, false, 800);
                        return;
                    }

                    // Leaving calibration restarts motion without the grace delay.
                    if (!GoToSensorCalibration)
                    {
                        if (isCalibrating == true || isGoingToCalibration)
                        {
                            if (isCalibrating == true)
                            {
                                SimHub.Motion.MotionLogging.Current.Info("Motion : exiting calibration");
                            }

                            IdleOrOffToStartTransition(lastDt, false);
                            isGoingToCalibration = false;
                            isCalibrating = false;
                        }
                    }

                    // Effects produce the raw state; GetMotionState then applies simulation
                    // overrides, safety stops, suspension and the blended transition.
                    currentState = EffectsProcessor.Process(this, currentMotionInputData);
                    currentState = GetMotionState(lastDt, currentState);

                    // When the output is not started, for example during cooldown, the tick ends
                    // here; the finally block still stores this state as LastState.
                    if (!StartOutput(lastDt))
                    {
                        return;
                    }

                    CompositeGeometryResult geometryResult = null;
                    // While the output is not yet ready for live data, the previous result is
                    // reused to hold position. Only the very first result is computed, and it is
                    // tagged ExitPark.
                    var waitedOverride = Output.IsReadyForLiveMotionData();

                    if (LastCompositeGeometryResult == null || waitedOverride)
                    {
                        if (!waitedOverride)
                        {
                            currentState.Phase = Phase.ExitPark;
                        }

                        // Suspended or idling platforms get empty input data, so telemetry-driven
                        // geometry does not move.
                        geometryResult = this.GeometryAggregator.UpdateCore(lastDt, currentState, (IsSuspended || GoInIdleMode) ? new MotionInputData() : currentMotionInputData);
                    }
                    else
                    {
                        geometryResult = LastCompositeGeometryResult;
                    }

                    // While idle is requested the result is computed but not sent to the output or
                    // to motion compensation.
                    if (!GoInIdleMode)
                    {
                        Output.Update(geometryResult);

                        for (int i = 0; i < MotionCompensations.Length; i++)
                        {
                            var motionCompensation = MotionCompensations[i];

                            motionCompensation.Update(
                                geometryResult,
                                this.GetGeometry(MotionTarget.Primary).MotionCompensationSettings,
                                this.GetGeometry(MotionTarget.Secondary)?.MotionCompensationSettings ?? new SixDofsMotionCompensationSettings(),
                                this.GetActiveMotionCompensationFilterSettings(),
                                this.MotionCompensationOverride,
                                this.WitMotionManager.GetSensorValues(),
                                false,
                                this.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.IsContinuousYawEnabled() ?? false);
                        }

                        // The sensor only receives results computed from live motion data.
                        if (waitedOverride)
                        { 
                            this.WitMotionManager.Update(geometryResult.PrimaryGeometryResult, lastDt);
                        }

                    }

                    LastCompositeGeometryResult = geometryResult;
                }
            }
            finally
            {
                // Keeps the previous LastState when this tick produced no state, for example after
                // an early return.
                LastState = currentState ?? LastState;
            }
        }

        /// <summary>
        /// Clears the header controls on the UI thread and stops the output. It records the close
        /// time that drives the reconnect cooldown. It also resets the transition and drops the
        /// last result, so the next start computes a fresh pose.
        /// </summary>
        private void CloseOutput()
        {
            Application.Current.Dispatcher.InvokeAsync(() => { this.HeaderControls.Clear(); });

            isEndingOutput = false;
            Output.Stop();
            this.QuickMotionTest.Disable();
            this.LastCloseStorage.LastClose = DateTime.UtcNow;
            StateTransition.Reset();
            LastCompositeGeometryResult = null;
        }

        /// <summary>
        /// Runs at UI rate, separately from Update, and reads the shared last results. Any
        /// exception is logged instead of being thrown to the UI loop.
        /// </summary>
        internal void UpdateUIData(TimeData timeData)
        {
            try
            {
                ShowFilterDiag();
                this.FiltersTracker.UpdateUIData();
                this.GlobalMotionCompensationFilterSettings.UpdateUIData(this);

                // Placeholder objects keep bindings from ever seeing null before the first result
                // exists.
                LastGeometryResultUI = LastGeometryResult ?? new GeometryResult { MotionState = new MotionState() };
                LastCompositeGeometryResultUI = LastCompositeGeometryResult ?? new CompositeGeometryResult();


                // Transition diagnostics are refreshed only while the debug window is open.
                if (CrashEffectResultTransitionDebug != null)
                {
                    this.StateTransition.UpdateUIData();
                    EffectsProcessor.UpdateUIData();
                }

                var primaryGeometryResult = LastCompositeGeometryResultUI.PrimaryGeometryResult;
                var secondaryGeometryResult = LastCompositeGeometryResultUI.SecondaryGeometryResult;

                if (primaryGeometryResult?.PrimaryAxisStates != null)
                {
                    // SetSize grows or shrinks the collection to the axis count, using the factory
                    // for new items. The values are then copied into the existing items by index.
                    PrimaryAxisStates.SetSize(primaryGeometryResult.PrimaryAxisStates.Count(), () => new PrimaryAxisState());
                }

                if (secondaryGeometryResult?.PrimaryAxisStates != null)
                {
                    SecondaryAxisStates.SetSize(secondaryGeometryResult.PrimaryAxisStates.Count(), () => new PrimaryAxisState());
                }

                if (primaryGeometryResult?.PrimaryAxisStates != null)
                {
                    PrimaryAxisStates.SetSize(primaryGeometryResult.PrimaryAxisStates.Count(), () => new PrimaryAxisState());
                }

                if (primaryGeometryResult?.BeltAxisStates != null)
                {
                    BeltAxisStates.SetSize(primaryGeometryResult.BeltAxisStates.Count(), () => new PrimaryAxisState());
                }

                for (int i = 0; i < (primaryGeometryResult?.PrimaryAxisStates?.Count() ?? 0); i++)
                {
                    PrimaryAxisStates[i].Role = primaryGeometryResult.PrimaryAxisStates[i].Role;
                    PrimaryAxisStates[i].ValuePercent = primaryGeometryResult.PrimaryAxisStates[i].ValuePercent;
                    PrimaryAxisStates[i].ValueCenterPercent = primaryGeometryResult.PrimaryAxisStates[i].ValueCenterPercent;
                }

                for (int i = 0; i < (secondaryGeometryResult?.PrimaryAxisStates?.Count() ?? 0); i++)
                {
                    SecondaryAxisStates[i].Role = secondaryGeometryResult.PrimaryAxisStates[i].Role;
                    SecondaryAxisStates[i].ValuePercent = secondaryGeometryResult.PrimaryAxisStates[i].ValuePercent;
                    SecondaryAxisStates[i].ValueCenterPercent = secondaryGeometryResult.PrimaryAxisStates[i].ValueCenterPercent;
                }

                for (int i = 0; i < (primaryGeometryResult?.BeltAxisStates?.Count() ?? 0); i++)
                {
                    BeltAxisStates[i].Role = LastGeometryResultUI.BeltAxisStates[i].Role;
                    BeltAxisStates[i].ValuePercent = LastGeometryResultUI.BeltAxisStates[i].ValuePercent;
                    BeltAxisStates[i].ValueCenterPercent = LastGeometryResultUI.BeltAxisStates[i].ValueCenterPercent;
                }

                this.SimulatedMotionStateAggregator.UpdateUIData(timeData, this);
                UpdateDeviceState();

                // Shows the cooldown fraction while enabled and cooling down. Otherwise it shows
                // the transition progress during a ramp, and 1 in every other case. For example, a
                // cooldown fraction of 0.4 displays 0.4.
                TransitionPosition = (currentCooldownPercent > 0 && IsEnabled) ? currentCooldownPercent : (StateTransition.InTransition && StateTransition.TransitionProgress > 0 ? StateTransition.TransitionProgress : 1);

                this.GeometryAggregator?.UpdateUIData();
                Output?.UpdateUIData();
                this.WitMotionManager?.UpdateUIData();
                this.OpenXRMC?.UpdateUIData();



                // CurrentProfile must be set here; a null profile throws, and the catch block logs
                // it.
                for (int i = 0; i < this.CurrentProfile.Effects.Count; i++)
                {
                    IMotionEffect effect = this.CurrentProfile.Effects[i];
                    effect?.UpdateUIData(timeData);
                }
            }
            catch (Exception ex)
            {
                SimHub.Motion.MotionLogging.Current.Error(ex);
            }
        }

        /// <summary>
        /// The factory is only called when no effect of that exact type exists. The new effect
        /// takes the catalog's enabled state and the profile family's defaults.
        /// </summary>
        private static void AddIfMissing(MotionEffectsProfile settings, AvailableEffect t, Func<IMotionEffect> e)
        {
            if (!settings.Effects.Any(i => i.GetType() == t.Type))
            {
                var newItem = e();
                newItem.SettingsBase.IsEnabled = t.PreEnabled;
                newItem.LoadDefaultSettings(settings.TargetGameFamily);
                settings.Effects.Add(newItem);
            }
        }

        /// <summary>
        /// Removes every effect assignable to T from the profile.
        /// </summary>
        private void RemoveIfExisting<T>(MotionEffectsProfile p)
        {
            p.Effects.RemoveAll(e => e is T);
        }

        /// <summary>
        /// Orders effects by their index in the catalog list; types not in the list get 99999 and
        /// so sort after all known ones.
        /// </summary>
        private void Sort(MotionEffectsProfile p, List<Type> types)
        {
            var typesex = types.ToList();

            p.Effects.SortObservable(i =>
            {
                var idx = typesex.IndexOf(i.GetType());

                if (idx < 0)
                {
                    return 99999;
                }

                return idx;
            });
        }

        /// <summary>
        /// Notifies only when the reference changes, so assigning the same result object again
        /// raises nothing.
        /// </summary>
        public CompositeGeometryResult LastCompositeGeometryResultUI
        {
            get => lastCompositeGeometryResultUI;
            private set
            {
                if (Equals(lastCompositeGeometryResultUI, value))
                {
                    return;
                }

                lastCompositeGeometryResultUI = value;

                RaisePropertyChanged(nameof(this.LastCompositeGeometryResultUI));
            }
        }

        /// <summary>
        /// Primary part of the last sent result; null before the first result and after
        /// CloseOutput.
        /// </summary>
        internal GeometryResult LastGeometryResult => LastCompositeGeometryResult?.PrimaryGeometryResult;

        [JsonIgnore]
        public GeometryResult LastGeometryResultUI
        {
            get => lastGeometryResultUI;
            private set
            {
                if (Equals(lastGeometryResultUI, value))
                {
                    return;
                }

                lastGeometryResultUI = value;
                RaisePropertyChanged(nameof(this.LastGeometryResultUI));
            }
        }

        [JsonIgnore]
        public ObservableCollection<PrimaryAxisState> PrimaryAxisStates
        {
            get => primaryAxisStates;
            internal set
            {
                if (Equals(primaryAxisStates, value))
                {
                    return;
                }

                primaryAxisStates = value;
                RaisePropertyChanged(nameof(this.PrimaryAxisStates));
            }
        }

        [JsonIgnore]
        public ObservableCollection<PrimaryAxisState> SecondaryAxisStates
        {
            get => secondaryAxisStates;
            internal set
            {
                if (Equals(secondaryAxisStates, value))
                {
                    return;
                }

                secondaryAxisStates = value;
                RaisePropertyChanged(nameof(this.SecondaryAxisStates));
            }
        }

        [JsonIgnore]
        public ObservableCollection<PrimaryAxisState> BeltAxisStates
        {
            get => beltAxisStates;
            internal set
            {
                if (Equals(beltAxisStates, value))
                {
                    return;
                }

                beltAxisStates = value;
                RaisePropertyChanged(nameof(BeltAxisStates));
            }
        }

        [JsonIgnore]
        public bool ForceOnline
        {
            get => forceOnline;
            set
            {
                if (forceOnline == value)
                {
                    return;
                }

                forceOnline = value;

                RaisePropertyChanged(nameof(this.ForceOnline));
            }
        }

        [JsonIgnore]
        public bool ForceOnlineOverride
        {
            get => forceOnlineOverride;
            set
            {
                if (forceOnlineOverride == value)
                {
                    return;
                }

                forceOnlineOverride = value;

                RaisePropertyChanged(nameof(this.ForceOnlineOverride));
            }
        }

        /// <summary>
        /// While false, Update releases motion compensation and the sensor and does no motion work.
        /// </summary>
        public bool IsActive
        {
            get => isActive;
            internal set
            {
                if (isActive == value)
                {
                    return;
                }

                isActive = value;
                RaisePropertyChanged(nameof(this.IsActive));
            }
        }

        /// <summary>
        /// Later sources override earlier ones: remote simulation, then local simulation, then the
        /// quick motion test, then an OpenXR pose. An output failure or safety stop replaces
        /// everything with a frozen state and lengthens the ramp to at least 4000. In the normal
        /// case Suspended, ForceSuspend and NotReady override in that order, so the last one that
        /// applies wins. A change of StateKind from the previous tick starts a new ramp before
        /// blending.
        /// </summary>
        private GroupedMotionState GetMotionState(ITimeData timeData, GroupedMotionState currentState)
        {
            if (this.RemoteSimulatedMotionStateAggregator.IsEnabled)
            {
                currentState = this.RemoteSimulatedMotionStateAggregator.GetState(timeData, this);
            }

            if (this.SimulatedMotionStateAggregator.IsEnabled)
            {
                currentState = this.SimulatedMotionStateAggregator.GetState(timeData, this);
            }

            if (this.QuickMotionTest.IsEnabled)
            {
                currentState = this.QuickMotionTest.GetState(GetGeometry(MotionTarget.Primary), timeData, this);
            }

            var openXRMCState = OpenXRMC.GetPose(GetGeometry(MotionTarget.Primary), timeData, this);

            if (openXRMCState != null)
            {
                currentState = openXRMCState;
            }

            int stateChangeDelay = 2000;

            if (Output.ConnectionState == OutputConnectionState.Failure)
            {
                // The frozen state is copied once, from an existing stop state, the last state or
                // the current state, and then reused on every tick of the episode.
                this.eStopState = this.eStopState ?? new GroupedMotionState(eStopState ?? LastState ?? currentState);
                stateChangeDelay = Math.Max(Output.MotionDevice.PowerSettings.AfterConnectMotionDelay, 4000);
                this.eStopState.StateKind = "SafetyStopped";

                currentState = this.eStopState;
            }
            else if (Output.IsSafetyStopped())
            {
                this.eStopState = this.eStopState ?? new GroupedMotionState(eStopState ?? LastState ?? currentState);
                this.eStopState = this.eStopState ?? LastState ?? currentState;
                stateChangeDelay = Math.Max(Output.MotionDevice.PowerSettings.AfterConnectMotionDelay, 4000);
                this.eStopState.StateKind = "SafetyStopped";

                currentState = this.eStopState;
            }
            else
            {
                // The first normal tick after a stop clears the frozen state and uses the longer
                // ramp to return to live motion.
                if (eStopState != null)
                {
                    eStopState = null;
                    stateChangeDelay = Math.Max(Output.MotionDevice.PowerSettings.AfterConnectMotionDelay, 4000);
                }

                if (IsSuspended)
                {

                    currentState = new GroupedMotionState
                    {
                        StateKind = "Suspended"
                    };

                    // Every effect is told it is suspended on each suspended tick.
                    foreach (var effect in this.CurrentProfile.Effects)
                    {
                        effect.UpdateSuspended();
                    }
                }

                if (ForceSuspend)
                {
                    currentState = new GroupedMotionState
                    {
                        StateKind = "ForceSuspend"
                    };
                }

                if (!Output.IsReadyForLiveMotionData())
                {
                    currentState = new GroupedMotionState
                    {
                        StateKind = "NotReady"
                    };
                }
            }

            // A kind change, for example to Suspended, starts a ramp so the platform blends to the
            // new state instead of jumping.
            if (currentState.StateKind != LastState.StateKind)
            {
                StateTransition.StartTransition(timeData, stateChangeDelay, 0, false);
            }

            var result = StateTransition.DoTransition(timeData, currentState);
            // The blended result carries the target's kind, so the next tick compares against the
            // target rather than against the blend.
            result.StateKind = currentState.StateKind;

            return result;
        }

        /// <summary>
        /// Returns true when the output is already started. Otherwise it resets idle and
        /// calibration tracking and starts the output only after DisconnectReconnectDelay seconds
        /// have passed since the last close. For example, with 10 s and a close 4 s ago, it stores
        /// 0.4 as the cooldown fraction and returns false. After starting, it returns true only
        /// when the output is Connected or in Failure; other states return false and are checked
        /// again on the next tick.
        /// </summary>
        private bool StartOutput(ITimeData timeData)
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
                        SimHub.Motion.MotionLogging.Current.Info(("Motion : Starting motion, " + Geometry.Name + " " + Geometry.VariationName).Trim());
                        IsSuspended = false;
                        this.GeometryAggregator.ApplySettings();
                        Output.ApplySettings();
                        Output.Start();

                        // Header controls come from the output and are built on the UI thread.
                        Application.Current.Dispatcher.InvokeAsync(() => { this.HeaderControls = new ObservableCollection<Control>(Output.GetHeaderControls()); });

                        if (Output.ConnectionState == OutputConnectionState.Connected || Output.ConnectionState == OutputConnectionState.Failure)
                        {
                            isIdling = null;
                            this.IdleManager.ResetLastActivity();
                            // isIdling goes back to null, so the idle check treats the fresh start
                            // as unknown, and the start ramp begins with the grace delay.
                            IdleOrOffToStartTransition(timeData);
                            return true;
                        }
                    }
                }
                else
                {
                    currentCooldownPercent = PowerSettings.DisconnectReconnectDelay>0? (DateTime.UtcNow - LastCloseStorage.LastClose).TotalSeconds / PowerSettings.DisconnectReconnectDelay : 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the transitions debug window in dev mode with the view enabled while motion is on,
        /// and closes it otherwise. Dispatcher.Invoke blocks the caller until the window work is
        /// done. The field is cleared before closing, and the Closed handler also clears it, so
        /// later ticks stop using the window.
        /// </summary>
        private void ShowFilterDiag()
        {
            if ((this.MotionPluginSettings.DevMode && this.MotionPluginSettings.EnableTransitionsView && IsEnabled))
            {
                if (this.CrashEffectResultTransitionDebug == null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.CrashEffectResultTransitionDebug = new CrashEffectResultTransitionDebug
                        {
                            StateSwitchTransition = StateTransition,
                            CrashTransition = EffectsProcessor.crashStateTransition,
                            EffectsSettingsTransition = EffectsProcessor.switchEffectResultTransition,
                            ShowCloseButton = false
                        };
                        CrashEffectResultTransitionDebug.Closed += (s, e) => { CrashEffectResultTransitionDebug = null; };
                        CrashEffectResultTransitionDebug.Show();
                    });
                }
            }
            else
            {
                if (this.CrashEffectResultTransitionDebug != null)
                {
                    var w = CrashEffectResultTransitionDebug;
                    CrashEffectResultTransitionDebug = null;

                    Application.Current.Dispatcher.Invoke(() => { w.Close(); });
                }
            }
        }

        /// <summary>
        /// Replaces LastState with an Unknown placeholder and restarts the transition as a 2000 ms
        /// ramp. With graceDelay, the ramp waits AfterConnectMotionDelay seconds first; for
        /// example, 3 gives a 3000 ms wait.
        /// </summary>
        private void IdleOrOffToStartTransition(ITimeData timeData, bool graceDelay = true)
        {
            LastState = new GroupedMotionState
            {
                StateKind = "Unknown"
            };

            StateTransition.Reset();

            StateTransition.StartTransition(timeData, 2000, graceDelay ? PowerSettings.AfterConnectMotionDelay * 1000 : 0, false);
        }

        /// <summary>
        /// Derives the displayed state from IsValid, IsEnabled, IsSuspended and the output
        /// connection; the first matching branch wins. Failure and NotFound count as failures. The
        /// error sound plays only on a tick where a failure follows a non-failure tick, so a long
        /// failure plays it once.
        /// </summary>
        private void UpdateDeviceState()
        {
            var wasFailure = false;

            if (!IsValid)
            {
                DeviceState = MotionDeviceState.NotConfigured;
                return;
            }

            if (IsSuspended && Output.IsConnected)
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
                    wasFailure = true;
                }
                else if (Output.ConnectionState == OutputConnectionState.NotFound)
                {
                    DeviceState = MotionDeviceState.NotFound;
                    wasFailure = true;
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
                else
                {
                    // Calibration and idle states take precedence over the not-ready check, so a
                    // connected platform parking for calibration shows that state and not
                    // Starting.
                    if (GoToSensorCalibration && isCalibrating == false)
                    {
                        DeviceState = MotionDeviceState.GoingToCalibration;
                    }
                    else if (GoToSensorCalibration && isCalibrating == true)
                    {
                        DeviceState = MotionDeviceState.Calibrating;
                    }
                    else if (GoInIdleMode && isIdling == false)
                    {
                        DeviceState = MotionDeviceState.GoingToIdle;
                    }
                    else if (GoInIdleMode && isIdling == true)
                    {
                        DeviceState = MotionDeviceState.Idle;
                    }
                    else if (!Output.IsReadyForLiveMotionData())
                    {
                        DeviceState = MotionDeviceState.Starting;
                    }
                    else
                    {
                        DeviceState = MotionDeviceState.Active;
                    }
                }
            }
            else if (!IsEnabled && !Output.IsConnected)
            {
                DeviceState = MotionDeviceState.Disabled;
            }

            if (wasError != true)
            {
                if (wasFailure && UseErrorSound)
                {
                    PluginManager.Instance.GetPlugin<IAudioPlayPlugin>()?.Play(@"Sounds\Motion-Error.mp3");
                }
            }

            wasError = wasFailure;

            // A safety stop is only reported while the device is in a running state.
            IsSafetyStopped = IsRunning && Output?.IsSafetyStopped() == true;
        }

        /// <summary>
        /// Replaces the output with a new instance of its own runtime type, wrapped as an
        /// aggregator and assigned through the setter so InitOwners runs, then loads that type's
        /// defaults.
        /// </summary>
        public virtual void ResetOutputSettings()
        {
            if (Output != null)
            {
                Output = ((IMotionOutput)Activator.CreateInstance(Output.GetType())).ToAggregated();
                Output.LoadDefaultSettings();
            }
        }

        /// <summary>
        /// Rebuilds the primary geometry as a new instance of its type. For generic composites it
        /// adds fresh default axes of the same types, so the axis layout is kept but every setting
        /// is reset. The secondary geometry is not touched.
        /// </summary>
        internal void ResetGeometrySettings()
        {
            var geometry = GetGeometry(MotionTarget.Primary);
            if (geometry != null)
            {
                var result = (ICompositeGeometry)Activator.CreateInstance(geometry.GetType());

                if (result is IGenericCompositeGeometry g && geometry is IGenericCompositeGeometry gs)
                {
                    foreach (var axis in gs.Axis)
                    {
                        g.Axis.Add((IMotionExtraAxis)Activator.CreateInstance(axis.GetType()));
                    }
                }

                SetGeometry(MotionTarget.Primary, result);
            }
        }

        /// <summary>
        /// The output gets every game data update; the wind adapter only gets them when a wind axis
        /// exists, and it receives the data by reference.
        /// </summary>
        internal void DataUpdate(PluginManager pluginManager, GameData data)
        {
            this.Output?.DataUpdate(pluginManager, data);

            if (this.HasWind)
            {
                this.WindMotionAdapter.DataUpdate(pluginManager, ref data);
            }
        }

        /// <summary>
        /// Imports controllers from an exported file. In replace mode it asks for confirmation: an
        /// exported aggregator replaces the whole set, while a single controller is wrapped,
        /// assigned and reviewed. In append mode each imported controller is added to the current
        /// aggregator and reviewed one at a time. Effect profiles are not changed by either mode.
        /// </summary>
        internal async Task ImportControllers(FrameworkElement owner)
        {
            var fileDialog = new SHOpenFileDialog("MotionOutputSettingExport", Environment.SpecialFolder.Personal, "SimHub")
            {
                Filter = "Motion Output Setting (*.shmotioncontroller)|*.shmotioncontroller"
            };

            if (fileDialog.ShowDialog() == true)
            {
                MotionControllerSettings settings = null;
                settings = JsonExtensions.FromJsonFileOrDefault<MotionControllerSettings>(fileDialog.FileName);
                // An unreadable file or a file without a controller is ignored.
                if (settings?.Output == null)
                    return;

                var outputs = GetAllOutputs(settings.Output);

                OutputsImportDialog dialog = new OutputsImportDialog() { Outputs = outputs };

                if (await dialog.ShowDialogWindowAsync(owner) == DialogResult.OK)
                {
                    if (!dialog.AppendControllers)
                    {
                        if (settings != null && settings.Output != null)
                        {
                            if (await SHMessageBox.Show("Do you want to replace your existing controllers ? (motion effects profiles won't be changed)", "Import controller", MessageBoxButton.YesNo, MessageBoxImage.Question) == DialogResult.Yes)
                            {
                                if (settings.Output is ControllersAggregatorOutput)
                                {
                                    Output = settings.Output.ToAggregated();
                                    Output.ResetSetupWarnings();
                                }
                                else
                                {
                                    ControllersAggregatorOutput aggregator = new ControllersAggregatorOutput();
                                    aggregator.AddController(settings.Output);
                                    Output = aggregator;
                                    settings.Output.ResetSetupWarnings();
                                    await ReviewAggregator.ReviewController(settings.Output, owner);
                                }

                            }
                        }
                    }
                    else
                    {
                        var aggr = Output as ControllersAggregatorOutput;

                        if (aggr == null)
                        {
                            aggr = new ControllersAggregatorOutput();
                            aggr.AddController((IMotionOutput)Output);
                        }

                        foreach (var output in outputs)
                        {
                            aggr.AddController(output);
                            await ReviewAggregator.ReviewController(output, owner);
                        }

                        // When aggr is the existing Output, the setter sees the same reference and
                        // returns without raising change events or calling InitOwners.
                        Output = aggr;
                    }
                }
            }
        }

        /// <summary>
        /// Flattens an aggregator into its controllers; any other output becomes a one-item list.
        /// </summary>
        private List<IMotionOutput> GetAllOutputs(IMotionOutput output)
        {
            if (output is ControllersAggregatorOutput x)
            {
                return x.AggregatedOutputs.Select(i => i.Output).ToList();
            }
            else
            {
                return new List<IMotionOutput> { output };
            }
        }

        /// <summary>
        /// Closes the views opened by this device and by its output.
        /// </summary>
        internal void CloseChildViews()
        {
            this.MotionDeviceViewsManager.CloseChildViews();
            Output?.CloseChildViews();
        }

        /// <summary>
        /// Checked by UpdateDeviceState before playing the error sound on a new failure.
        /// </summary>
        public bool UseErrorSound
        {
            get => useErrorSound;
            set
            {
                if (useErrorSound == value)
                {
                    return;
                }

                useErrorSound = value;
                RaisePropertyChanged(nameof(UseErrorSound));
            }
        }

        [JsonIgnore]
        public ObservableCollection<Control> HeaderControls
        {
            get => headerControls;
            private set
            {
                if (Equals(headerControls, value))
                {
                    return;
                }

                headerControls = value;
                RaisePropertyChanged(nameof(HeaderControls));
            }
        }

        /// <summary>
        /// Latched calibration request. Update clears it once the calibration ramp completes or the
        /// sensor disconnects, and StartOutput clears it whenever the output starts.
        /// </summary>
        public bool GoToSensorCalibration
        {
            get => goToSensorCalibration;
            private set
            {
                if (goToSensorCalibration == value)
                {
                    return;
                }

                goToSensorCalibration = value;
                RaisePropertyChanged(nameof(GoToSensorCalibration));
            }
        }

        internal void AfterSaving()
        {
            Output?.AfterSaving();
        }

        /// <summary>
        /// Passes the loaded notification to the output and to the primary geometry when they
        /// exist.
        /// </summary>
        internal void AfterLoading()
        {
            Output?.AfterLoading();
            ((IMotionGeometryItem)Geometry)?.AfterLoading();
        }

        /// <summary>
        /// Crash protection is handled entirely by the effects processor.
        /// </summary>
        internal void TriggerCrashProtection()
        {
            this.EffectsProcessor.TriggerCrashProtection();
        }

        /// <summary>
        /// Accepted only while motion is enabled and the sensor is connected. It sets a flag that
        /// the next Update tick turns into a calibration request, and returns false without effect
        /// otherwise.
        /// </summary>
        public bool TriggerCalibrateSensor()
        {
            if (IsEnabled && this.WitMotionManager.IsConnected)
            {
                CalibrateSensor = true;
                return true;
            }

            return false;
        }

        public bool CrashDetectionSound
        {
            get => crashDetectionSound;
            set
            {
                if (crashDetectionSound == value)
                {
                    return;
                }

                crashDetectionSound = value;
                RaisePropertyChanged(nameof(CrashDetectionSound));
            }
        }


        #endregion Public methods
    }
}
