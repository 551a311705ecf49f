/*
 * Runs the shared life cycle of a motion output that drives actuators: start, idle or live motion,
 * park and stop, with its naming and settings serialized alongside. Start resets the run state and
 * calls the subclass StartInternal. After that, the host calls KeepAlive, which stays on the idle
 * path while idling is allowed or in assignation mode and otherwise forwards to Update. The first
 * Update unparks by ramping actuators from their park positions to the live positions; later
 * frames are boosted, sent and recorded, and leaving motion parks by ramping the recorded
 * positions back. Running code reads a JSON clone of Settings that ApplySettings discards, and
 * Start, Stop and motion stop share one lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Controls;
using GameReaderCommon;
using MathNet.Numerics.Integration;
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.Booster;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.Motion.Transitions;
using TaltaZa.Collections;
using TaltaZa.Extensions;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Color = System.Drawing.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using Point = System.Drawing.Point;
using ScrollChangedEventArgs = System.Windows.Controls.ScrollChangedEventArgs;
using TextBlock = System.Windows.Controls.TextBlock;
using MessageBox = System.Windows.MessageBox;
using TaltaZa;
using Timer = System.Timers.Timer;
using Vector = System.Windows.Vector;
using System.Security.Policy;
using Console = System.Diagnostics.Debug;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.Motion.Outputs
{
    /// <summary>
    /// Base for outputs whose subclasses supply the device calls (StartInternal, UpdateInternal,
    /// KeepAliveInternal, StopInternal); with opt-in serialization only members marked JsonProperty
    /// are written. Actuator features such as ordering, park positions and range limits need
    /// TSettings to implement IActuatorOrderingSettings; most members test for it with an is check
    /// and fall back to null or empty, while GetActuatorRole casts directly.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class MotionOutputBase<TSettings> : IMotionOutput<TSettings>, IMotionOutput, IDisposable, IAbstractSerialize, INotifyPropertyChanged where TSettings : OutputSettingsBase
    {
        private ImportType importType;

        private string comments;

        [JsonProperty]
        public virtual ImportType ImportType
        { 
            get => importType;
            set
            {
                // Equal values return early so a no-op assignment raises no change event.
                if (importType == value)
                {
                    return;
                }

                importType = value;
                NotifyPropertyChanged(nameof(ImportType));
            }
        }

        /// <summary>
        /// Defaults to true, so a custom name shows the original Name beside it until this is
        /// turned off.
        /// </summary>
        private bool showOriginalName = true;
        private string customName;
        private string customNamePattern;

        [JsonProperty]
        public virtual string Comments
        {
            get => comments;
            set
            {
                if (string.Equals(comments, value))
                {
                    return;
                }

                comments = value;
                NotifyPropertyChanged(nameof(Comments));
            }
        }

        /// <summary>
        /// Changing the custom name also raises DisplayName, CompleteName and SecondaryName, since
        /// all three are computed from it.
        /// </summary>
        [JsonProperty]
        public virtual string CustomName
        {
            get => customName;
            set
            {
                if (string.Equals(customName, value))
                {
                    return;
                }

                customName = value;
                NotifyPropertyChanged(nameof(DisplayName));
                NotifyPropertyChanged(nameof(CompleteName));
                NotifyPropertyChanged(nameof(SecondaryName));
                NotifyPropertyChanged(nameof(CustomName));
            }
        }

        /// <summary>
        /// A null pattern is left out of the JSON instead of being written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public virtual string CustomNamePattern
        {
            get => customNamePattern;
            set
            {
                if (string.Equals(customNamePattern, value))
                {
                    return;
                }

                customNamePattern = value;
                NotifyPropertyChanged(nameof(CustomNamePattern));
            }
        }

        /// <summary>
        /// Controls whether SecondaryName, and through it CompleteName, carries the original Name.
        /// </summary>
        [JsonProperty]
        public virtual bool ShowOriginalName
        {
            get => showOriginalName;
            set
            {
                if (showOriginalName == value)
                {
                    return;
                }

                showOriginalName = value;
                NotifyPropertyChanged(nameof(SecondaryName));
                NotifyPropertyChanged(nameof(CompleteName));
                NotifyPropertyChanged(nameof(ShowOriginalName));
            }
        }
        /// <summary>
        /// Custom name when non-empty, otherwise Name; a null Name yields an empty string, never
        /// null.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                var name = !string.IsNullOrEmpty(CustomName) ? CustomName : Name;
                return name ?? "";
            }
        }

        /// <summary>
        /// Example: CustomName "Front", Name "Ctrl", ShowOriginalName on and port description "P1"
        /// give "Front (Ctrl) (P1)". When SecondaryName is null, the custom name is dropped and
        /// only "Ctrl (P1)" remains. A blank or whitespace port description adds nothing.
        /// </summary>
        [JsonIgnore]
        public string CompleteName
        {
            get
            {
                var baseName = SecondaryName != null ? $"{DisplayName} ({Name})" : $"{Name}";
                if (Settings is IPortInformation portInformation && !string.IsNullOrWhiteSpace(portInformation.PortDescription))
                {
                    baseName = baseName + $" ({portInformation.PortDescription})";
                }
                return baseName;
            }
        }

        /// <summary>
        /// Null unless a custom name is set and ShowOriginalName is on, in which case it is Name.
        /// </summary>
        public string SecondaryName
        {
            get
            {
                if (string.IsNullOrEmpty(CustomName) || !ShowOriginalName)
                {
                    return null;
                }
                return Name;
            }
        }

        /// <summary>
        /// Shared handler for exceptions raised while talking to the device. It logs the full
        /// exception, keeps a short message for display and sets Failure, which the transition loop
        /// and Stop both check. Trim('\n') followed by Trim('\r') strips a trailing carriage return
        /// and line feed from the message.
        /// </summary>
        protected void ProcessCommunicationError(Exception ex)
        {
            MotionLogging.Current.Error($"{CompleteName} : Connection to controller lost : {ex.ToString().Trim('\n').Trim('\r')}");
            MotionLogging.Current.Debug(ex.ToString());
            LastErrorMessage = $"Connection to controller lost : {ex.Message.Trim('\n').Trim('\r')}";
            ConnectionState = OutputConnectionState.Failure;
        }

        protected void NotifyMotorDisconnect(int motorIdx, ActuatorRole role)
        {
        }

        [JsonIgnore]
        public abstract string Name
        {
            get;
        }

        public virtual bool CanResetSettings => true;

        public abstract Control SettingsControl { get; }

        [JsonIgnore]
        public abstract string PreviewIcon { get; }

        /// <summary>
        /// Subclass-specific configuration checks; GetOutputConfigurationErrors yields these first
        /// and then adds the actuator-order check.
        /// </summary>
        protected abstract IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment);

        /// <summary>
        /// Called by Stop after parking and leaving idle, inside the start/stop lock, whether or
        /// not the output had failed.
        /// </summary>
        public abstract void StopInternal();


        /// <summary>
        /// Returns a Failure or NotFound output to Disconnected and clears the last error.
        /// Connected and Disconnected states are left as they are.
        /// </summary>
        public void RearmAfterFailure()
        {
            if (ConnectionState == OutputConnectionState.Failure)
            {
                ConnectionState = OutputConnectionState.Disconnected;
            }
            if (ConnectionState == OutputConnectionState.NotFound)
            {
                ConnectionState = OutputConnectionState.Disconnected;
            }
            LastErrorMessage = null;
        }

        /// <summary>
        /// Lazy iterator: nothing is checked until the result is enumerated. The actuator-order
        /// check is skipped when ignoreAxisAssignment is true.
        /// </summary>
        public IEnumerable<string> GetOutputConfigurationErrors(bool ignoreAxisAssignment)
        {
            foreach (var error in GetOutputConfigurationErrorsInternal(ignoreAxisAssignment))
            {
                yield return error;
            }
            if (Settings is IActuatorOrderingSettings actuatorSettings)
            {
                if (!ignoreAxisAssignment && actuatorSettings.ActuatorOrderingSettings.ConfigurationIncomplete)
                {
                    yield return $"Actuator order settings have not been configured.";
                }
            }
        }

        /// <summary>
        /// Pause in milliseconds between transition frames and between the steps of start, stop,
        /// park and idle changes; subclasses may override it.
        /// </summary>
        public virtual int RefreshRateMs => 2;

        protected abstract void KeepAliveInternal(CompositeGeometryResult geometryResult);

        protected abstract void StartInternal();

        /// <summary>
        /// Sends one frame of positions to the device with the given settings. The base calls it
        /// from Update and from every step of DirectActuatorTransition.
        /// </summary>
        protected abstract void UpdateInternal(CompositeGeometryResult geometryResult, TSettings currentSettings);

        /// <summary>
        /// Moves actuators from their park positions to the position of the first live frame. The
        /// live position is read from geometryResult through DumpPositions. When every park
        /// position is null, there is nothing to ramp and the method returns at once. Subclasses
        /// can add a standby, an initial hold and a wake-up delay through the three GetUnPark
        /// methods, all 0 here.
        /// </summary>
        protected virtual void Unpark(CompositeGeometryResult geometryResult, TSettings settings)
        {
            Thread.Sleep(RefreshRateMs);
            var initialPosition = DumpPositions(geometryResult, settings);
            var parkPositions = GetParkPositions(settings, false);
            if (parkPositions.All(i => i == null))
            {
                return;
            }
            MotionLogging.Current.Info($"{CompleteName} : Starting unpark");
            // The park positions are the start list and the live positions the end list; Park
            // passes them the other way round.
            DirectActuatorTransition(parkPositions, initialPosition.Select(i => (double?)i).ToList(), settings,
                GetParkDurationMS(), GetUnParkStandbyDurationMS(), GetUnParkInitialWaitMS(), GetUnParkWakeUpDelayMS());
            MotionLogging.Current.Info($"{CompleteName} : Unpark finished");
            Thread.Sleep(RefreshRateMs);
        }

        protected virtual int GetUnParkStandbyDurationMS()
        {
            return 0;
        }

        protected virtual int GetUnParkInitialWaitMS()
        {
            return 0;
        }

        protected virtual int GetUnParkWakeUpDelayMS()
        {
            return 0;
        }

        /// <summary>
        /// Reverse of Unpark: ramps from LastUpdatePositions, the last frame that Update or a
        /// transition recorded, to the park positions over GetParkDurationMS. It uses no standby,
        /// hold or wake-up delay.
        /// </summary>
        protected virtual void Park(TSettings settings)
        {
            Thread.Sleep(RefreshRateMs);
            var initialPosition = this.LastUpdatePositions;
            var parkPositions = GetParkPositions(this.Settings, true);
            if(parkPositions.All(i => i == null))
            {
                return;
            }
            MotionLogging.Current.Info($"{CompleteName} : Starting park");

            DirectActuatorTransition(
                initialPosition.Select(i => (double?)i).ToList(), parkPositions,
                settings,
                GetParkDurationMS(), 0);
            MotionLogging.Current.Info($"{CompleteName} : Park finished");
            Thread.Sleep(RefreshRateMs);
        }

        /// <summary>
        /// Ramp length for both park and unpark: the configured ParkDuration for actuator-ordered
        /// settings, otherwise 5000 ms.
        /// </summary>
        protected virtual int GetParkDurationMS()
        {
            if (Settings is IActuatorOrderingSettings actuatorSettings)
            {
                return actuatorSettings.ActuatorOrderingSettings.ParkDuration;
            }
            return 5000;
        }

        /// <summary>
        /// Ramps every actuator from one list of positions to another by sending frames through
        /// UpdateInternal until the GeometryResultTransition ends, blocking the calling thread
        /// meanwhile. The phases are an optional wake-up frame and delay, an optional hold at the
        /// start, one frame at the start, then the timed ramp. It returns early when both lists
        /// match, or when ConnectionState turns Failure after a frame.
        /// </summary>
        protected void DirectActuatorTransition(List<double?> startPosition, List<double?> endPositions,
            TSettings settings, int transitionDurationMs, int standbyDuration, int initialWaitMS = 0,
            int unParkWakeUpDelayMS = 0)
        {

            // Puts each value in slot AxisUnused0 + i. GetAxisValue returns those slots unchanged,
            // with no range limit or reversal, so park positions that already carry their reversal
            // reach the device as given.
            CompositeGeometryResult ToGeometryResult(double[] values)
            {
                var geometryResult = new GeometryResult();
                for (int i = 0; i < values.Length; i++)
                {
                    geometryResult.SetAxisPosition(ActuatorRole.AxisUnused0 + i, 0, ActuatorMovementUnit.None, values[i], null, false);
                }
                return new CompositeGeometryResult(geometryResult);
            }
            Thread.Sleep(RefreshRateMs);
            // A null or missing entry takes the other list's value at that index, then 0, so an
            // actuator with only one known position stays still. Example: start [0.2, null, 0.1]
            // and end [-1, 0.3] give start [0.2, 0.3, 0.1] and end [-1, 0.3, 0.1]; only the first
            // actuator moves.
            var amountOfActuator = Math.Max(startPosition.Count, endPositions.Count);
            var initialPositionConverted = new double[amountOfActuator];
            var endPositionsConverted = new double[amountOfActuator];
            for (int i = 0; i < amountOfActuator; i++)
            {
                initialPositionConverted[i] = startPosition.ItemAtIndexOrDefault(i) ?? endPositions.ItemAtIndexOrDefault(i) ?? 0;
                endPositionsConverted[i] = endPositions.ItemAtIndexOrDefault(i) ?? startPosition.ItemAtIndexOrDefault(i) ?? 0;
            }

            // With identical lists not even the wake-up or hold frames are sent.
            if (initialPositionConverted.SequenceEqual(endPositionsConverted))
            {
                //nothing to do
                return;
            }

            var parkStartPosition = ToGeometryResult(initialPositionConverted);
            var parkEndPosition = ToGeometryResult(endPositionsConverted);

            // Wake-up: one frame at the start position, then a plain sleep with no further frames.
            if (unParkWakeUpDelayMS>0)
            {
                UpdateInternal(parkStartPosition,settings);
                Thread.Sleep(unParkWakeUpDelayMS);
            }
            // Hold: resends the start position every RefreshRateMs until initialWaitMS have
            // passed, measured in UTC wall time.
            if (initialWaitMS > 0)
            {
                var beginWait = DateTime.UtcNow;
                while (DateTime.UtcNow - beginWait < TimeSpan.FromMilliseconds(initialWaitMS))
                {
                    UpdateInternal(parkStartPosition, settings);
                    Thread.Sleep(RefreshRateMs);
                }
            }
            var watcher = new Core.TimeWatcher();
            var transition = new GeometryResultTransition();
            
            // One frame of the start position passes through the transition before StartTransition
            // is called with the same tData. A Failure after that frame ends the method before the
            // ramp begins.
            var tData = watcher.GetDtMs();
            UpdateInternal(new CompositeGeometryResult(transition.DoTransition(tData, parkStartPosition.PrimaryGeometryResult)), settings);
            Thread.Sleep(RefreshRateMs);
            if (ConnectionState == OutputConnectionState.Failure)
            {
                return;
            }
            // deferredMs places the standby period before the ramp itself; Park passes 0.
            transition.StartTransition(tData, transitionDurationMs, deferredMs: standbyDuration);
            // Each pass sends the next frame towards the end position and records it in
            // LastUpdatePositions, so a later Park starts from wherever the ramp stopped. The loop
            // exits after the frame on which InTransition turns false, or on Failure.
            while (true)
            {
                tData = watcher.GetDtMs();
                var result = new CompositeGeometryResult(transition.DoTransition(tData, parkEndPosition.PrimaryGeometryResult));
                UpdateInternal(result, settings);
                LastUpdatePositions = DumpPositions(result, settings);
                if (ConnectionState == OutputConnectionState.Failure)
                {
                    return;
                }
                Thread.Sleep(RefreshRateMs);
                if(!transition.InTransition)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Value that DumpPositions uses for an actuator with no role; null becomes 0 there.
        /// </summary>
        protected virtual double? GetUnassignedAxisValue(int idx, TSettings settings)
        {
            return null;
        }

        /// <summary>
        /// Reads back the position of each actuator slot, 0 to MaxActuators - 1, through
        /// GetAxisValue without boost. Returns null when the settings have no actuator ordering.
        /// </summary>
        private List<double> DumpPositions(CompositeGeometryResult geometryResult, TSettings settings)
        {
            if (Settings is IActuatorOrderingSettings actuatorSettings)
            {
                var result = new List<double>();
                for (int i = 0; i < actuatorSettings.ActuatorOrderingSettings.MaxActuators; i++)
                {
                    result.Add(GetAxisValue(geometryResult, i, settings, defaultUnassignedValue: GetUnassignedAxisValue(i, settings).GetValueOrDefault()));
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Builds one entry per actuator slot, taken from each role's ParkPositionFromRole or its
        /// ParkPosition setting depending on UseParkPositionsFromRoles. A null entry leaves
        /// DirectActuatorTransition to use the other list's value for that actuator. Park passes
        /// true for park and Unpark passes false.
        /// </summary>
        protected virtual List<double?> GetParkPositions(TSettings settings, bool park)
        {
            if (Settings is IActuatorOrderingSettings actuatorSettings)
            {
                if (UseParkPositionsFromRoles)
                {
                    var result = new List<double?>();
                    for (int i = 0; i < actuatorSettings.ActuatorOrderingSettings.MaxActuators; i++)
                    {
                        result.Add(GetActuatorParkPositionFromRole(i, settings, park));
                    }
                    return result;
                }

                {
                    var result = new List<double?>();
                    for (int i = 0; i < actuatorSettings.ActuatorOrderingSettings.MaxActuators; i++)
                    {
                        result.Add(GetActuatorParkPosition(i, settings, park));
                    }
                    return result;

                }
            }
            return null;
        }

        /// <summary>
        /// Subclasses return true to take park positions from ParkPositionFromRole instead of the
        /// ParkPosition setting.
        /// </summary>
        protected virtual bool UseParkPositionsFromRoles => false;

        /// <summary>
        /// An axis counts as mapped when its role exists and its Role is non-zero; a missing role
        /// falls back to ActuatorRole.None.
        /// </summary>
        protected bool IsAxisMapped(int axisId, TSettings settings) => (GetActuatorRole(axisId, Settings)?.Role ?? ActuatorRole.None) != 0;

        public virtual void AfterSaving()
        {
            this.Settings.AfterSaving();
        }

        public virtual void AfterLoading()
        {
            this.Settings.AfterLoading();
        }

        /// <summary>
        /// Pairs of target and role for every non-zero Role, copied into a list; empty when the
        /// settings have no actuator ordering.
        /// </summary>
        public virtual IEnumerable<(MotionTarget MotionTarget, ActuatorRole Role)> GetConfiguredAxis() 
        {
            if (Settings is IActuatorOrderingSettings actuatorSettings)
            {
                return actuatorSettings.ActuatorOrderingSettings.GetCurrentRolesLight().Select(i => (i.MotionTarget, i.Role)).Where(i => i.Role != 0).ToList();
            }
            return Enumerable.Empty<(MotionTarget MotionTarget, ActuatorRole Role)>();
        }

        /// <summary>
        /// Reads one target's axis from the geometry, falling back to defaultUnassignedValue when
        /// the axis is absent.
        /// </summary>
        public virtual double GetActuatorValue((MotionTarget MotionTarget, ActuatorRole Role) target, CompositeGeometryResult geometryResult, double defaultUnassignedValue = 0)
        {
            return geometryResult.GetAxisValueOrDefault(target.MotionTarget, target.Role, defaultUnassignedValue);
        }

        /// <summary>
        /// Resolves slot idx in this order: a raw AxisUnused slot value, as
        /// DirectActuatorTransition sends; an Actuator slot value scaled by the range limit; the
        /// default when no role is assigned; otherwise the role's axis value, boosted or not,
        /// scaled and negated if reversed. Example: RangeLimit 80 gives 0.8, so a role value of 0.5
        /// with ReverseDirection becomes -0.4.
        /// </summary>
        public virtual double GetAxisValue(CompositeGeometryResult geometryResult, int idx, TSettings currentSettings, bool boostAllowed = false, double defaultUnassignedValue = 0)
        {
            var actuatorRole = GetActuatorRole(idx, currentSettings);
            // A missing role means 100 percent, a factor of 1.
            var rangeLimit = (actuatorRole?.RangeLimit ?? 100d) / 100d;

            // Raw slot: neither range limit nor reversal is applied.
            if (geometryResult.PrimaryGeometryResult.Axis.TryGetValue((ActuatorRole)((int)ActuatorRole.AxisUnused0 + idx), out var unusedSlotPosition))
            {
                return unusedSlotPosition.Position;
            }
            // Direct actuator slots are scaled but not reversed.
            if (geometryResult.PrimaryGeometryResult.Axis.TryGetValue((ActuatorRole)((int)ActuatorRole.Actuator0 + idx), out var actuatorSlotPosition))
            {
                return actuatorSlotPosition.Position * rangeLimit;
            }
            if (actuatorRole == null)
            {
                return defaultUnassignedValue;
            }
            var value = 0.0;
            if (boostAllowed)
            {
                value = geometryResult.GetBoostedAxisValueOrDefault(actuatorRole.MotionTarget, actuatorRole.Role, defaultUnassignedValue);
            }
            else
            {
                value = (double)geometryResult.GetAxisValueOrDefault(actuatorRole.MotionTarget, actuatorRole.Role, defaultUnassignedValue);
            }
            if (actuatorRole.ReverseDirection)
            {
                return -(value * rangeLimit);
            }
            return value * rangeLimit;
        }

        /// <summary>
        /// Role assigned to slot idx, or null past the end of the list. The direct cast throws when
        /// the settings do not implement IActuatorOrderingSettings.
        /// </summary>
        public virtual ActuatorRoleAssignment GetActuatorRole(int idx, TSettings currentSettings)
        {
            return ((IActuatorOrderingSettings)currentSettings).ActuatorOrderingSettings.GetCurrentRolesLight().ItemAtIndexOrDefault(idx);
        }

        /// <summary>
        /// Maps the configured ParkPosition from a 0 to 100 scale to -1 to 1 through x / 50 - 1: 0
        /// gives -1, 50 gives 0 and 100 gives 1, and a missing role counts as 50. A reversed
        /// actuator gets the negated value. Returns null when UseParkPositionEx is off or the
        /// settings lack actuator ordering.
        /// </summary>
        public virtual double? GetActuatorParkPosition(int idx, TSettings currentSettings, bool park)
        {
            if ((currentSettings is IActuatorOrderingSettings) && (currentSettings as IActuatorOrderingSettings).ActuatorOrderingSettings.UseParkPositionEx)
            {
                var parkPosition = ((((object)currentSettings) as IActuatorOrderingSettings).ActuatorOrderingSettings.GetCurrentRolesLight().ItemAtIndexOrDefault(idx)?.ParkPosition ?? 50) / 50 - 1;
                if (((currentSettings) as IActuatorOrderingSettings).ActuatorOrderingSettings.GetCurrentRolesLight().ItemAtIndexOrDefault(idx)?.ReverseDirection ?? false)
                {
                    parkPosition *= -1;
                }
                return parkPosition;
            }
            return null;
        }

        /// <summary>
        /// Uses the role's ParkPositionFromRole as given, negated for a reversed actuator. A null
        /// value stays null through the lifted multiplication, as it does for a missing role.
        /// </summary>
        public virtual double? GetActuatorParkPositionFromRole(int idx, TSettings currentSettings, bool park)
        {
            if ((currentSettings is IActuatorOrderingSettings) )
            {
                var parkPosition = (((object)currentSettings) as IActuatorOrderingSettings).ActuatorOrderingSettings.GetCurrentRolesLight().ItemAtIndexOrDefault(idx)?.ParkPositionFromRole;
                if (((currentSettings) as IActuatorOrderingSettings).ActuatorOrderingSettings.GetCurrentRolesLight().ItemAtIndexOrDefault(idx)?.ReverseDirection ?? false)
                {
                    parkPosition *= -1;
                }
                return parkPosition;
            }
            return null;
        }

        private bool isStarted;
        /// <summary>
        /// Set only by Start and Stop; each change also raises CanBeSwitched, its inverse.
        /// </summary>
        public bool IsStarted
        {
            get { return isStarted; }
            private set
            {
                if (isStarted == value)
                {
                    return;
                }

                isStarted = value;
                NotifyPropertyChanged(nameof(CanBeSwitched));
                NotifyPropertyChanged(nameof(IsStarted));
            }
        }

        public bool CanBeSwitched { get => !IsStarted; }

        /// <summary>
        /// isMotionStarted spans from the first Update after Start until CheckMotionStop parks, and
        /// isIdleStarted spans an idle period in the same way. Start resets both.
        /// </summary>
        private bool isMotionStarted;
        private bool isIdleStarted;

        protected bool IsIdleStarted() => isIdleStarted;

        private bool _isReadyForLiveMotionData;
        /// <summary>
        /// Stamps the time of each real change, which the post-unpark delay in
        /// IsReadyForLiveMotionData measures from; assigning the same value keeps the old stamp.
        /// </summary>
        private bool isReadyForLiveMotionData 
        {
            get { return _isReadyForLiveMotionData; }
            set
            {
                if(_isReadyForLiveMotionData != value)
                {
                    IsReadyForLiveMotionDataLastChanged = DateTime.UtcNow;
                }
                _isReadyForLiveMotionData = value;
            }
        }

        /// <summary>
        /// Null after Start until the first KeepAlive or Update. The first KeepAlive therefore logs
        /// the switch to idle, while the first Update logs nothing.
        /// </summary>
        private bool? wasIdling;

        private DateTime IsReadyForLiveMotionDataLastChanged { get; set; }

        /// <summary>
        /// Positions last sent in live motion or during a transition, one per actuator slot; Park
        /// starts its ramp from them.
        /// </summary>
        public List<double> LastUpdatePositions { get; private set; }

        /// <summary>
        /// True once the unpark has finished; when GetPostUnparkDelayMS is positive, only after
        /// that delay has also passed. Example: with a 500 ms delay and an unpark ending at time T,
        /// the result is false at T + 300 and true from T + 500.
        /// </summary>
        public virtual bool IsReadyForLiveMotionData()
        {
            var postUnparkDelayMS = GetPostUnparkDelayMS();
            if(postUnparkDelayMS>0 && isReadyForLiveMotionData)
            {
                return (DateTime.UtcNow - IsReadyForLiveMotionDataLastChanged).TotalMilliseconds >= postUnparkDelayMS;
            }
            return isReadyForLiveMotionData;
        }

        protected virtual int GetPostUnparkDelayMS()
        {
            return 0;
        }

        /// <summary>
        /// Per-frame entry for the idle path. When idling is allowed or in assignation mode, it
        /// parks any running motion, enters idle once and calls KeepAliveInternal; otherwise it
        /// forwards the frame to Update. Exceptions end in ProcessCommunicationError instead of
        /// propagating.
        /// </summary>
        public void KeepAlive(CompositeGeometryResult geometryResult)
        {
            var currentSettings = this.GetRunningSettings();
            try
            {
                if (SettingsBase.AllowIdling || IsAssignationMode)
                {
                    if (!wasIdling.GetValueOrDefault())
                    {
                        OnEvent($"Switching to idle mode");
                        wasIdling = true;
                    }
                    CheckMotionStop(currentSettings);
                    CheckIdleStart(geometryResult, currentSettings);
                    KeepAliveInternal(geometryResult);
                }
                else
                {
                    Update(geometryResult);
                }
            }
            catch (Exception ex)
            {
                ProcessCommunicationError(ex);
            }
        }

        /// <summary>
        /// Refuses a second start with an exception, resets the run flags, applies settings and
        /// calls StartInternal; AfterStarting runs only if StartInternal left the output Connected.
        /// A failure inside is logged and stored as Failure rather than thrown. IsStarted stays
        /// true, so another Start throws until Stop runs.
        /// </summary>
        public virtual void Start(bool isAssignationMode = false)
        {
            lock(startStopLock) 
            {
                if (IsStarted)
                {
                    throw new Exception($"{CompleteName} : Controller is already running, can't start it.");
                }
                MotionLogging.Current.Info($"{CompleteName} : Starting controller output {(isAssignationMode ? "(Assignation mode)" : "")}");
                // When MotionDevice or its aggregator is null, the null-conditional calls skip the
                // reset.
                this.MotionDevice?.GeometryAggregator?.ResetStatesBeforeStarting();
                IsStarted = true;
                isReadyForLiveMotionData = false;
                isMotionStarted = false;
                isIdleStarted = false;
                IsAssignationMode = isAssignationMode;
                SafetyState = SafetyState.None;
                try
                {
                    this.timerHelperRequest.Start();
                    // ApplySettings drops the previous running snapshot, so this run's frames use
                    // a fresh clone of Settings.
                    ApplySettings();
                    Thread.Sleep(RefreshRateMs);
                    StartInternal();
                    Thread.Sleep(RefreshRateMs);
                    OnEvent("Controller started");
                    if (IsConnected)
                    {
                        AfterStarting();
                    }
                    MotionLogging.Current.Info($"{CompleteName} : controller output started {(isAssignationMode ? "(Assignation mode)" : "")}");
                    // Reset so the first KeepAlive of this run logs the switch to idle.
                    wasIdling = null;
                }
                catch (Exception ex)
                {
                    MotionLogging.Current.Error(ex);
                    LastErrorMessage = ex.Message;
                    ConnectionState = OutputConnectionState.Failure;
                }
            }
        }

        /// <summary>
        /// Started by Start and at each motion or idle start, stopped at the end of Stop.
        /// </summary>
        private TimerHelperRequest timerHelperRequest = new TimerHelperRequest();

        /// <summary>
        /// Serializes Start, Stop and CheckMotionStop. When Stop calls CheckMotionStop, the lock is
        /// taken again on the same thread, which a C# lock allows.
        /// </summary>
        private object startStopLock = new object();


        public virtual void AfterStarting()
        {
        }

        public virtual void BeforeStopping()
        {
        }

        /// <summary>
        /// Parks and leaves idle only when the output has not failed, since both steps send to the
        /// device; StopInternal runs either way. Whatever happens, IsStarted ends false and the
        /// state Disconnected, which also clears a Failure; errors are only logged.
        /// </summary>
        public virtual void Stop()
        {
            lock(startStopLock) 
            {
                try
                {
                    Thread.Sleep(RefreshRateMs);
                    OnEvent("Stopping controller");
                    MotionLogging.Current.Info($"{CompleteName} : Stopping controller output {(IsAssignationMode ? "(Assignation mode)" : "")}");
                    var currentSettings = this.GetRunningSettings();
                    if (!IsFailed)
                    {
                        CheckMotionStop(currentSettings);
                        CheckIdleStop(currentSettings);
                        BeforeStopping();
                    }
                    Thread.Sleep(RefreshRateMs);
                    StopInternal();
                    Thread.Sleep(RefreshRateMs);
                }
                catch (Exception ex)
                {
                    MotionLogging.Current.Error(ex.ToString());
                }
                finally
                {
                    IsStarted = false;
                    ConnectionState = OutputConnectionState.Disconnected;
                    MotionLogging.Current.Info($"{CompleteName} : Controller output stopped {(IsAssignationMode ? "(Assignation mode)" : "")}");
                }

            }
            // Runs outside the lock, after the state has already been reset.
            this.timerHelperRequest.Stop();
        }

        /// <summary>
        /// Live frame path: leaves idle if needed, unparks on the first call after Start or a park,
        /// applies the fine boost, sends the frame and records the positions. Any exception,
        /// including one rethrown from the unpark, ends in ProcessCommunicationError.
        /// </summary>
        public void Update(CompositeGeometryResult geometryResult)
        {
            var currentSettings = this.GetRunningSettings();
            try
            {
                if (wasIdling.GetValueOrDefault())
                {
                    OnEvent($"Switching out of idle mode");
                    wasIdling = false;
                }
                CheckIdleStop(currentSettings);
                CheckMotionStart(geometryResult, currentSettings);
                geometryResult = BoostActuators(geometryResult);
                UpdateInternal(geometryResult, currentSettings);
                // Recorded after each sent frame, so Park starts from the latest one.
                LastUpdatePositions = DumpPositions(geometryResult, currentSettings);
            }
            catch (Exception ex)
            {
                ProcessCommunicationError(ex);
            }
        }

        /// <summary>
        /// One FineMotionAssist per target and axis role. Entries keep their state from frame to
        /// frame and are dropped when the boost is turned off.
        /// </summary>
        protected Dictionary<(MotionTarget MotionTarget, ActuatorRole Role, int MotorIdx), FineMotionAssist> Boosters { get; } = new Dictionary<(MotionTarget Target, ActuatorRole Role, int MotorIdx), FineMotionAssist>();

        /// <summary>
        /// With fine boost on, works on a clone so the caller's result stays unchanged, and fills
        /// BoostedPosition for each boostable axis with a positive range. The boost settings are
        /// pushed into the assist before every update, so changes apply on the next frame.
        /// </summary>
        private CompositeGeometryResult BoostActuators(CompositeGeometryResult geometryResult)
        {
            if (this.MotionDevice.CurrentProfile.FineBoosterSettings.IsEnabled)
            {
                geometryResult = geometryResult.Clone();
                geometryResult.ForAll((MotionTarget target, GeometryResult a) =>
                {
                    foreach (var kv in a.Axis)
                    {
                        if (kv.Value.CanBeBoosted)
                        {
                        double range = 0;
                        // For rotary axes the range is the arc length for one degree of crank
                        // rotation, π × CrankLength / 180; a crank length of 90 gives about 1.571.
                        if (kv.Value.Unit == ActuatorMovementUnit.Degrees)
                        {
                            range = Math.PI * kv.Value.CrankLength / 180; //the amount of translation created by the rotation
                        }
                        else
                        {
                            range = kv.Value.Range;
                        }
                        if (range > 0)
                        {
                            var strengthAssist = Boosters.GetOrAdd((target, kv.Key, 99), () => new FineMotionAssist());

                            this.MotionDevice.CurrentProfile.FineBoosterSettings.SetSettings(strengthAssist);
                            kv.Value.BoostedPosition = strengthAssist.UpdateNormalized(kv.Value.Position, range);
                        } else Debugger.Break();
                        }
                    }
                });
                return geometryResult;
            }
            else
            {
                // Clearing drops the accumulated assist state, so re-enabling the boost starts
                // fresh.
                Boosters.Clear();
                return geometryResult;
            }
        }

        /// <summary>
        /// Empty hooks for subclasses. The start hooks run before the unpark or on entering idle;
        /// the stop hooks run after the park or on leaving idle, and only while Connected.
        /// </summary>
        protected virtual void BeforeStartingIdle(CompositeGeometryResult geometryResult)
        {
        }

        protected virtual void BeforeStoppingIdle()
        {
        }

        protected virtual void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
        }
        protected virtual void BeforeStoppingMotion()
        {
        }

        /// <summary>
        /// The flag is set before the unpark, so only the first frame after Start or a park
        /// performs it. isReadyForLiveMotionData turns true only when the unpark completes. An
        /// exception is logged and rethrown to Update.
        /// </summary>
        private void CheckMotionStart(CompositeGeometryResult geometryResult, TSettings settings)
        {
            if (isMotionStarted)
            {
                return;
            }
            isMotionStarted = true;
            try
            {
                this.timerHelperRequest.Start();
                Thread.Sleep(RefreshRateMs);
                OnEvent("Starting motion");
                this.BeforeStartingMotion(geometryResult);
                Thread.Sleep(RefreshRateMs);
                OnEvent("Starting unpark");
                Unpark(geometryResult, settings);
                OnEvent("Unpark finished");
                Thread.Sleep(RefreshRateMs);
            }
            catch (Exception ex)
            {
                MotionLogging.Current.Error($"{CompleteName} : Motion output failure during motion start : {ex}");
                throw;
            }
            isReadyForLiveMotionData = true;
        }

        /// <summary>
        /// Ends a motion period under the start/stop lock: live data is refused at once, and the
        /// rig is parked only while Connected. Errors from the park are logged and swallowed, so
        /// KeepAlive and Stop carry on.
        /// </summary>
        private void CheckMotionStop(TSettings settings)
        {
            lock (startStopLock)
            {
                if (!isMotionStarted)
                {
                    return;
                }
                isReadyForLiveMotionData = false;
                if (!isMotionStarted)
                {
                    return;
                }
                isMotionStarted = false;
                try
                {
                    if (ConnectionState == OutputConnectionState.Connected)
                    {
                        Thread.Sleep(RefreshRateMs);
                        OnEvent("Starting park");
                        Park(settings);
                        OnEvent("Park over");
                        Thread.Sleep(RefreshRateMs);
                        BeforeStoppingMotion();
                        Thread.Sleep(RefreshRateMs);
                    }
                }
                catch (Exception ex)
                {
                    MotionLogging.Current.Error($"{CompleteName} : Motion output failure during motion stop : {ex}");
                }
            }
        }

        /// <summary>
        /// Enters idle once per idle period. Errors are logged and rethrown, and KeepAlive turns
        /// them into a communication error.
        /// </summary>
        private void CheckIdleStart(CompositeGeometryResult geometryResult, TSettings settings)
        {
            if (isIdleStarted)
            {
                return;
            }

            if (isIdleStarted)
            {
                return;
            }
            isIdleStarted = true; 
            try
            {
                this.timerHelperRequest.Start();
                Thread.Sleep(RefreshRateMs);
                OnEvent("Starting idle");
                MotionLogging.Current.Info($"{CompleteName} Starting idle");
                BeforeStartingIdle(geometryResult);
                Thread.Sleep(RefreshRateMs);
            }
            catch (Exception ex)
            {
                MotionLogging.Current.Error($"{CompleteName} : Motion output failure during motion start : {ex}");
                throw;
            }
        }

        /// <summary>
        /// Leaves idle once per idle period. The hook runs only while Connected, and its errors are
        /// logged, not thrown.
        /// </summary>
        private void CheckIdleStop(TSettings settings)
        {
            if (!isIdleStarted)
            {
                return;
            }

            if (!isIdleStarted)
            {
                return;
            }
            isIdleStarted = false;
            try
            {
                if (ConnectionState == OutputConnectionState.Connected)
                {
                    Thread.Sleep(RefreshRateMs);
                    OnEvent("Stopping idle");
                    MotionLogging.Current.Info($"{CompleteName} Stopping idle");
                    BeforeStoppingIdle();
                    Thread.Sleep(RefreshRateMs);
                }
            }
            catch (Exception ex)
            {
                MotionLogging.Current.Error($"{CompleteName} : Motion output failure during motion stop : {ex}");
            }
        }

        /// <summary>
        /// Receives status messages such as "Starting park"; the base ignores them.
        /// </summary>
        public virtual void OnEvent(string message)
        {
        }

        private TSettings settings;

        /// <summary>
        /// Replacing the settings raises every property derived from them, then OnSettingsChanged
        /// relinks the settings and their events; Settings itself is raised last.
        /// </summary>
        [JsonProperty]
        public virtual TSettings Settings
        {
            get { return settings; }
            set
            {
                if (Equals(settings, value))
                {
                    return;
                }

                settings = value;
                NotifyPropertyChanged(nameof(CompleteName));
                NotifyPropertyChanged(nameof(SettingsBase));
                NotifyPropertyChanged(nameof(OutputId));
                NotifyPropertyChanged(nameof(MappingResume));

                OnSettingsChanged();
                NotifyPropertyChanged(nameof(Settings));
            }
        }

        public OutputSettingsBase SettingsBase
        {
            get { return Settings; }
        }

        /// <summary>
        /// Snapshot used while running; null means the next GetRunningSettings must clone Settings
        /// again.
        /// </summary>
        private TSettings runningSettings;

        private TSettings RunningSettings
        {
            get
            {
                return runningSettings;
            }
            set
            {
                if (Equals(runningSettings, value))
                {
                    return;
                }

                runningSettings = value;
                NotifyPropertyChanged(nameof(RunningSettings));
            }
        }

        /// <summary>
        /// Discards the running snapshot, so edits made to Settings since the last clone take
        /// effect on the next GetRunningSettings call.
        /// </summary>
        public virtual void ApplySettings()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConfigurationValid"));   
            RunningSettings = null;
        }

        /// <summary>
        /// Kept in the settings object, so it follows them when Settings is replaced.
        /// </summary>
        [JsonIgnore]
        public Guid OutputId 
        {
            get { return SettingsBase.OutputId; } 
            set 
            {
                if(OutputId == value)
                {
                    return;
                }
                SettingsBase.OutputId = value;
                NotifyPropertyChanged(nameof(OutputId));
            } 
        }

        private string automaticOrigin;

        [JsonProperty]
        public virtual string AutomaticOrigin
        {
            get { return automaticOrigin; }
            set
            {
                if (string.Equals(automaticOrigin, value))
                {
                    return;
                }

                automaticOrigin = value;
                NotifyPropertyChanged(nameof(AutomaticOrigin));
            }
        }

        private IMotionOutput parentOutput;

        [JsonIgnore]
        public IMotionOutput ParentOutput
        {
            get { return parentOutput; }
            set
            {
                if (Equals(parentOutput, value))
                {
                    return;
                }

                parentOutput = value;
                NotifyPropertyChanged(nameof(ParentOutput));
            }
        }

        /// <summary>
        /// Clones Settings through JSON on first use and keeps the clone until ApplySettings clears
        /// it. Running code therefore never sees edits made to Settings in between.
        /// </summary>
        protected TSettings GetRunningSettings()
        {
            var runningSettings = RunningSettings;
            if (runningSettings == null)
            {
                runningSettings = this.Settings.JsonCloneSimple();
                RunningSettings = runningSettings;
            }
            return runningSettings;
        }

        /// <summary>
        /// Links the settings back to this output and subscribes to ordering and actuator-use
        /// changes. Removing each handler before adding it keeps a single subscription when the
        /// same settings object is assigned again. The final call raises the mapping events once
        /// for the new settings.
        /// </summary>
        private void OnSettingsChanged()
        {
            if (Settings != null)
            {
                Settings.Output = this;
            }
            if (Settings != null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConfigurationValid"));
            }
            var iActuatorOrderingSettings = Settings as IActuatorOrderingSettings;
            if (iActuatorOrderingSettings != null)
            {
                iActuatorOrderingSettings.ActuatorOrderingSettings.OrderingChanged -= ActuatorOrderingSettings_OrderingChanged;
                iActuatorOrderingSettings.ActuatorOrderingSettings.OrderingChanged += ActuatorOrderingSettings_OrderingChanged;
            }
            if (iActuatorOrderingSettings is IActuatorComsummerSettings iActuatorUsagerSettings)
            {
                iActuatorUsagerSettings.ActuatorUseChanged -= ActuatorOrderingSettings_OrderingChanged;
                iActuatorUsagerSettings.ActuatorUseChanged += ActuatorOrderingSettings_OrderingChanged;
            }
            ActuatorOrderingSettings_OrderingChanged(this, null);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only through RaiseReservedSerialPortsChanged, for listeners of the ports that
        /// GetReservedSerialPorts lists.
        /// </summary>
        public event EventHandler OnReservedSerialPortsChanged;

        public void RaiseReservedSerialPortsChanged()
        {
            this.OnReservedSerialPortsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Lets subclasses raise PropertyChanged with another object as the sender.
        /// </summary>
        protected virtual void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The form the outputs call: the change of one of their properties (by default the calling one).
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => NotifyPropertyChanged(propertyName);

        /// <summary>
        /// Same as OnPropertyChanged, under another name.
        /// </summary>
        protected void FirePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => NotifyPropertyChanged(propertyName);

        protected void OnPropertyChangedAuto([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => NotifyPropertyChanged(propertyName);

        public abstract IEnumerable<string> GetReservedSerialPorts();

        public virtual IEnumerable<Control> GetHeaderControls()
        {
            return Enumerable.Empty<Control>();
        }

        /// <summary>
        /// Valid when the error list, checked with axis assignment, is empty; a null list also
        /// counts as valid. Evaluated again on each read.
        /// </summary>
        public virtual bool IsConfigurationValid => GetOutputConfigurationErrors(false)?.Any() != true;

        /// <summary>
        /// Example: roles unmapped, A, unmapped, B give "#2 A, #4 B" using short names and
        /// numbering from 1. "No mapped axis" is returned only when a role list exists with nothing
        /// mapped; without actuator ordering the result is an empty string.
        /// </summary>
        public virtual string MappingResume
        {
            get
            {
                var axis = new List<string>();
                var actuatorOrdering = this.Settings as IActuatorOrderingSettings;
                var currentRolesLight = actuatorOrdering?.ActuatorOrderingSettings?.GetCurrentRolesLight();
                if (currentRolesLight != null)
                {
                    var index = 0;
                    foreach (var actuator in currentRolesLight)
                    {
                        index++;
                        if (actuator.Role != 0)
                        {
                            axis.Add($"#{index} {actuator.Role.GetShortName()}");
                        }
                    }
                    if (axis.Count == 0)
                    {
                        return $"No mapped axis";
                    }
                }
                return string.Join(", ", axis);
            }
        }

        /// <summary>
        /// Shared handler for ordering and actuator-use changes: refreshes the mapping text and the
        /// validity flag, then raises AxisMappingChanged.
        /// </summary>
        private void ActuatorOrderingSettings_OrderingChanged(object sender, EventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MappingResume"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConfigurationValid"));
            AxisMappingChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler AxisMappingChanged;

        /// <summary>
        /// Loads a default mapping only while the ordering is still incomplete, so an existing
        /// configuration is kept.
        /// </summary>
        public virtual void TryLoadDefaultMapping(IEnumerable<ActuatorRole> roles, ICompositeGeometry newGeometry)
        {
            if (this.Settings is IActuatorOrderingSettings actuatorSettings && actuatorSettings.ActuatorOrderingSettings.ConfigurationIncomplete)
            {
                if (Settings is IActuatorOrderingSettings actuatorSettingsAfterLoad)
                    actuatorSettingsAfterLoad.ActuatorOrderingSettings?.TryLoadDefaultMapping(roles, newGeometry);
            }
        }

        /// <summary>
        /// Assigns a new random id, which OutputId stores in the settings.
        /// </summary>
        public void ResetId()
        {
            OutputId = Guid.NewGuid();
        }

        public virtual void LoadDefaultSettings()
        {
            Settings.LoadDefaultSettings();
        }

        public virtual void Dispose()
        {
        }

        [JsonProperty]
        public virtual ReviewManager ReviewManager { get; } = new ReviewManager();

        /// <summary>
        /// Any exception raised while closing the logging window is ignored.
        /// </summary>
        public virtual void CloseChildViews()
        {
            if (Settings is ILoggableOutputSettings loggableOutputSettings)
            {
                try
                {
                    loggableOutputSettings.TryCloseLoggingWindow();
                }
                catch (Exception)
                {
                }
            }
        }

        public virtual void DataUpdate(PluginManager pluginManager, GameData data)
        {
        }

        /// <summary>
        /// Each output begins with a default TSettings from its parameterless constructor.
        /// Assigning it through Settings raises the change events and hooks the ordering events
        /// before any load replaces it.
        /// </summary>
        protected MotionOutputBase()
        {
            this.Settings = Activator.CreateInstance<TSettings>();
            this.Settings.Output = this;
        }

        private OutputConnectionState connectionState;

        /// <summary>
        /// Each change also raises IsConnected and IsFailed, which are derived from it.
        /// </summary>
        public virtual OutputConnectionState ConnectionState
        {
            get { return connectionState; }
            set
            {
                if (connectionState == value)
                {
                    return;
                }

                connectionState = value;
                NotifyPropertyChanged(nameof(IsConnected));
                NotifyPropertyChanged(nameof(IsFailed));
                NotifyPropertyChanged(nameof(ConnectionState));
            }
        }

        private bool isAggregated;

        [JsonIgnore]
        public bool IsAggregated
        {
            get { return isAggregated; }
            set
            {
                if (isAggregated == value)
                {
                    return;
                }
                isAggregated = value;
                NotifyPropertyChanged(nameof(IsAggregated));
            }
        }

        private bool isAssignationMode;

        /// <summary>
        /// Set by Start from its argument; while true, KeepAlive stays on the idle path even when
        /// idling is not allowed.
        /// </summary>
        public bool IsAssignationMode
        {
            get { return isAssignationMode; }
            protected set
            {
                if (isAssignationMode == value)
                {
                    return;
                }
                isAssignationMode = value;
                NotifyPropertyChanged(nameof(IsAssignationMode));
            }
        }

        public virtual bool IsConnected { get => this.ConnectionState == OutputConnectionState.Connected; }

        /// <summary>
        /// NotFound counts as failed too, so Stop skips parking and leaving idle for it as well.
        /// </summary>
        public virtual bool IsFailed { get => this.ConnectionState == OutputConnectionState.Failure || ConnectionState == OutputConnectionState.NotFound; }

        public virtual bool IsPrimary { get => true; }

        private string lastErrorMessage;

        public string LastErrorMessage
        {
            get
            {
                return lastErrorMessage;
            }
            set
            {
                if (string.Equals(lastErrorMessage, value))
                {
                    return;
                }


                lastErrorMessage = value;
                NotifyPropertyChanged(nameof(LastErrorMessage));
            }
        }

        private MotionDevice motionDevice;

        [JsonIgnore]
        public virtual MotionDevice MotionDevice
        {
            get => motionDevice;
            set
            {
                if (Equals(motionDevice, value))
                {
                    return;
                }

                motionDevice = value;
                NotifyPropertyChanged(nameof(MotionDevice));


            }
        }

        private SafetyState safetyState;

        /// <summary>
        /// Reset to None by Start. Estop changes are logged only while Connected, and
        /// IsSafetyStopped treats any value above None as stopped.
        /// </summary>
        public SafetyState SafetyState
        {
            get
            {
                return safetyState;
            }
            protected set
            {
                if (safetyState == value)
                {
                    return;
                }
                if (safetyState != value)
                {
                    safetyState = value;
                    this.OnSafetyStateChanged();
                    NotifyPropertyChanged(nameof(SafetyState));
                    if (IsConnected)
                    {
                        if (safetyState == SafetyState.EStopped)
                        {
                            MotionLogging.Current.Info($"{CompleteName} : Estop engaged");
                        }
                        if (safetyState == SafetyState.None)
                        {
                            MotionLogging.Current.Info($"{CompleteName} : Estop disengaged");
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Runtime class name of the concrete output, serialized with it.
        /// </summary>
        [JsonProperty]
        public string TypeName
        {
            get { return this.GetType().Name; }
        }

        public virtual void Init()
        {
        }

        public virtual bool IsSafetyStopped()
        {
            return SafetyState > SafetyState.None;
        }

        public void OnSafetyStateChanged()
        {
        }

        /// <summary>
        /// Clears the setup warnings kept by the settings object.
        /// </summary>
        public virtual void ResetSetupWarnings()
        {
            this.Settings.ResetWarnings();
        }

        public virtual void UpdateUIData()
        {
        }

        private void ResetOutputState()
        {
        }
    }
}
