/*
 * Combines several motion outputs into one output that the motion pipeline drives as a single
 * unit. The serialized AggregatedOutputs collection holds the children, and its CollectionChanged
 * handler attaches each new child to this parent. The handler also gives the child the shared
 * motion device and subscribes to its axis-mapping, enable and serial-port events, so that cached
 * warnings are cleared and rebuilt lazily. Loading, saving, applying settings, data updates and
 * disposal are forwarded to the children. At start the enabled children are copied into
 * enabledOutputsAtStart and started in parallel. Keep-alive and update then feed each of them
 * through its own OutputWorker, and the combined connection state and error text are rebuilt from
 * that snapshot after every step.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using Simhub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.ControllersAggregator
{
    /// <summary>
    /// Opt-in serialization means only marked members are written. Of this class's own members,
    /// only AggregatedOutputs carries a JSON property attribute, so the children persist while
    /// names, states, device and settings overrides do not.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ControllersAggregatorOutput : MotionOutputBase<OutputSettingsBase>
    {
        /// <summary>
        /// Initializes a new instance of the ControllersAggregatorOutput class.
        /// </summary>
        public ControllersAggregatorOutput()
        {
            // Subscribing in the constructor means every item added to the collection from then on
            // goes through Outputs_CollectionChanged and gets attached to this parent.
            AggregatedOutputs.CollectionChanged += Outputs_CollectionChanged;
        }

        /// <inheritdoc />
        public override void CloseChildViews()
        {
            foreach (AggregatedOutput output in AggregatedOutputs)
            {
                output.Output?.CloseChildViews();
            }

            // One static call after the loop, rather than one per child, once each child has
            // closed its own views.
            SerialLoggingExtensions.CloseAllExistingLoggingWindows();
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // Base disposal runs first, then each child is disposed; entries with no output are
            // skipped.
            base.Dispose();
            foreach (AggregatedOutput output in AggregatedOutputs)
            {
                output.Output?.Dispose();
            }
        }

        /// <summary>
        /// Overridden only to keep the inherited value out of JSON; the getter returns the base
        /// value unchanged.
        /// </summary>
        [JsonIgnore]
        public override OutputSettingsBase Settings
        {
            get { return base.Settings; }
        }

        /// <inheritdoc/>
        public override bool CanResetSettings => false;

        /// <inheritdoc />
        public override void AfterLoading()
        {
            base.AfterLoading();
            // Entries without an output are dropped before the children get their own AfterLoading
            // call, so later code that reads i.Output on enabled entries does not meet them.
            AggregatedOutputs.RemoveAll(i => i.Output == null);
            foreach (AggregatedOutput output in AggregatedOutputs)
            {
                output.Output?.AfterLoading();
            }
        }

        /// <inheritdoc />
        public override void AfterSaving()
        {
            base.AfterSaving();
            foreach (AggregatedOutput output in AggregatedOutputs)
            {
                output.Output?.AfterSaving();
            }
        }

        /// <summary>
        /// Overridden only to exclude the device from JSON; children get this same device when they
        /// are added to the collection.
        /// </summary>
        [JsonIgnore]
        public override MotionDevice MotionDevice => base.MotionDevice;

        /// <summary>
        /// Handles changes to the motion device geometry by resetting unmapped axis and geometry caches.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">Event arguments.</param>
        private void MotionDevice_OnGeometryChanged(object sender, EventArgs e)
        {
            ResetUnmappedAxis();
        }

        /// <inheritdoc/>
        public override IEnumerable<(MotionTarget, ActuatorRole)> GetConfiguredAxis()
        {
            // Concatenates the axes of enabled children that have an output, without removing
            // duplicates. If two children both drive the same target and role, the pair appears
            // twice.
            return EnabledAggregatedOutputs.SelectMany(i => i.Output.GetConfiguredAxis());
        }

        /// <inheritdoc />
        public override void Start(bool isAssignationMode = false)
        {
            // isDryRun is assigned only here, so a later change of the device flag does not alter
            // how the current run is started, updated and stopped.
            isDryRun = MotionDevice.EnableDryRunMode;
            MotionLogging.Current.Info("Motion : Starting all motion controllers");
            base.Start(isAssignationMode);
        }

        /// <inheritdoc />
        public override void Stop()
        {
            base.Stop();
            MotionLogging.Current.Info("Motion : All motion controllers stopped");
        }

        [JsonIgnore]
        public override string Name => "Multiple controllers";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandPuzzle.png";

        public override Control SettingsControl => null;

        /// <summary>
        /// Gets all motion outputs that are set.
        /// </summary>
        private IEnumerable<IMotionOutput> AllOutputs
        {
            // Includes disabled children, so settings, data updates and warning resets still reach
            // controllers that are switched off.
            get { return AggregatedOutputs.Where(i => i.Output != null).Select(x => x.Output); }
        }

        /// <summary>
        /// Gets all enabled motion outputs that are set.
        /// </summary>
        private IEnumerable<IMotionOutput> EnabledOutputs
        {
            // Used for serial port reservations and the "No active output" check, where disabled
            // children must not count.
            get { return AggregatedOutputs.Where(i => i.IsEnabled && i.Output != null).Select(x => x.Output); }
        }

        /// <summary>
        /// Gets all enabled aggregated outputs whose motion output is set.
        /// </summary>
        private IEnumerable<AggregatedOutput> EnabledAggregatedOutputs
        {
            get { return AggregatedOutputs.Where(i => i.IsEnabled && i.Output != null); }
        }

        /// <inheritdoc/>
        public override void ApplySettings()
        {
            base.ApplySettings();
            foreach (IMotionOutput output in AllOutputs)
            {
                output.ApplySettings();
            }
        }

        [JsonIgnore]
        public override ReviewManager ReviewManager => base.ReviewManager;

        /// <inheritdoc/>
        public override void DataUpdate(PluginManager pluginManager, GameData data)
        {
            // Iterates over a copy, because an ObservableCollection enumerator throws if the
            // collection changes during enumeration. Children are updated before the base class
            // processes the same data.
            foreach (IMotionOutput output in AllOutputs.ToList())
            {
                output.DataUpdate(pluginManager, data);
            }

            base.DataUpdate(pluginManager, data);
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetReservedSerialPorts()
        {
            // A port reserved by several enabled children is returned once for each of them.
            return EnabledOutputs.SelectMany(i => i.GetReservedSerialPorts());
        }

        /// <inheritdoc />
        public override bool IsSafetyStopped()
        {
            // Checks the snapshot taken at start rather than the live collection. Before any
            // start, or in dry run, the snapshot is empty and the result is false.
            for (int i = 0; i < enabledOutputsAtStart.Length; i++)
            {
                AggregatedOutput output = enabledOutputsAtStart[i];
                if (output.Output?.IsSafetyStopped() == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <inheritdoc/>
        public override void ResetSetupWarnings()
        {
            foreach (IMotionOutput output in AllOutputs)
            {
                (output.SettingsBase as IActuatorOrderingSettings)?.ActuatorOrderingSettings?.ResetSetupWarnings();
                output.ResetSetupWarnings();
            }
        }

        /// <inheritdoc />
        public override void UpdateUIData()
        {
            // Index loop over a local reference to the collection; entries without an output are
            // skipped.
            ObservableCollection<AggregatedOutput> aggregatedOutputs = AggregatedOutputs;
            for (int i = 0; i < aggregatedOutputs.Count; i++)
            {
                aggregatedOutputs[i].Output?.UpdateUIData();
            }
        }

        /// <inheritdoc/>
        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            // In dry run no configuration error is reported at all, not even the lack of an active
            // output.
            if (MotionDevice.EnableDryRunMode) yield break;

            if (!EnabledOutputs.Any())
            {
                yield return "No active output";
            }

            List<DuplicatePortUsage> duplicatePorts = GetDuplicateSerialPorts();
            if (duplicatePorts.Count > 0)
            {
                // Each conflicting port becomes one indented line with the display names of the
                // children using it. For example, children A and B both reserving COM3 give a line
                // ending in "COM3 : A, B".
                yield return $"Duplicate serial ports assignement found :\r\n\t - " + string.Join("\r\n\t - ", duplicatePorts.Select(i => i.Port + " : " + string.Join(", ", i.Outputs.Select(o => o.DisplayName))));
            }

            // Each enabled child's own errors are prefixed with its display name and a comma so
            // the user can tell which controller reported them.
            foreach (string error in AggregatedOutputs.Where(i => i.IsEnabled).SelectMany(i => i.Output.GetOutputConfigurationErrors(ignoreAxisAssignment).Select(j => i.Output.DisplayName + ", " + j)))
            {
                yield return error;
            }
        }

        /// <summary>
        /// Handles changes to the output collection, updating event subscriptions and refreshing warnings.
        /// </summary>
        private void Outputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed items lose every handler added below. The parent link is cleared only if it
            // still points here, so a child that has since been attached elsewhere keeps that
            // link.
            if (e.OldItems != null)
            {
                foreach (AggregatedOutput output in e.OldItems.OfType<AggregatedOutput>())
                {
                    if (output.Output != null)
                    {
                        output.Output.AxisMappingChanged -= Output_AxisMappingChanged;
                        output.OnIsEnabledChanged -= Output_AxisMappingChanged;
                        output.OnIsEnabledChanged -= Output_OnReservedSerialPortsChanged;
                        output.Output.OnReservedSerialPortsChanged -= Output_OnReservedSerialPortsChanged;
                        if (ReferenceEquals(output.Output.ParentOutput, this))
                        {
                            output.Output.ParentOutput = null;
                            output.Output.IsAggregated = false;
                        }
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (AggregatedOutput output in e.NewItems.OfType<AggregatedOutput>())
                {
                    if (output.Output != null)
                    {
                        // A new child takes this aggregator's motion device, is flagged as
                        // aggregated and records this instance as its parent.
                        output.Output.MotionDevice = MotionDevice;
                        output.Output.IsAggregated = true;
                        output.Output.ParentOutput = this;
                        // Each handler is removed before it is added, so an item that arrives
                        // again while still subscribed ends with exactly one subscription. A Move,
                        // for example, reports the same item in both OldItems and NewItems.
                        output.Output.AxisMappingChanged -= Output_AxisMappingChanged;
                        output.Output.AxisMappingChanged += Output_AxisMappingChanged;
                        output.OnIsEnabledChanged -= Output_AxisMappingChanged;
                        output.OnIsEnabledChanged += Output_AxisMappingChanged;
                        output.OnIsEnabledChanged -= Output_OnReservedSerialPortsChanged;
                        output.OnIsEnabledChanged += Output_OnReservedSerialPortsChanged;
                        output.Output.OnReservedSerialPortsChanged -= Output_OnReservedSerialPortsChanged;
                        output.Output.OnReservedSerialPortsChanged += Output_OnReservedSerialPortsChanged;
                    }
                }
            }

            // Any change to the list can change which axes are mapped and which ports clash, so
            // both caches and the port warnings are refreshed.
            ResetUnmappedAxis();

            Output_OnReservedSerialPortsChanged(this, EventArgs.Empty);
        }

        private void Output_OnReservedSerialPortsChanged(object sender, EventArgs e)
        {
            // Nothing about ports is cached: DuplicateSerialPortsError rescans on every read, so
            // raising the notifications is enough.
            RaisePropertyChanged(this, nameof(DuplicateSerialPortsError));
            RaisePropertyChanged(this, nameof(HasWarnings));
        }

        /// <summary>
        /// Returns null when no port is shared. Otherwise it returns the same port listing as the
        /// configuration error, under a different heading and without the dash prefix.
        /// </summary>
        public string DuplicateSerialPortsError
        {
            get
            {
                List<DuplicatePortUsage> duplicatePorts = GetDuplicateSerialPorts();
                if (duplicatePorts.Count > 0)
                {
                    return $"The following serial ports are used by multiple active controllers :\r\n\t" + string.Join("\r\n\t", duplicatePorts.Select(i => i.Port + " : " + string.Join(", ", i.Outputs.Select(o => o.DisplayName))));
                }

                return null;
            }
        }

        /// <summary>
        /// Identifies serial ports used by multiple active outputs.
        /// </summary>
        /// <returns>A list of the serial ports used more than once, each with the outputs using it.</returns>
        private List<DuplicatePortUsage> GetDuplicateSerialPorts()
        {
            // Builds one (output, port) pair for every port reserved by an enabled child that has
            // an output.
            List<(IMotionOutput, string)> serialPortsUsedByFusionOutputs = new List<(IMotionOutput, string)>();
            foreach (AggregatedOutput fusionOutput in AggregatedOutputs)
            {
                if (fusionOutput.Output != null && fusionOutput.IsEnabled)
                {
                    foreach (string port in fusionOutput.Output.GetReservedSerialPorts())
                    {
                        serialPortsUsedByFusionOutputs.Add((fusionOutput.Output, port));
                    }
                }
            }

            // Groups by the port string with default, case-sensitive equality, so "COM3" and
            // "com3" do not clash. If A reserves COM3 and COM4 and B reserves COM3, the result
            // holds one entry, COM3 with [A, B]. One child reporting the same port twice also
            // yields an entry.
            List<DuplicatePortUsage> duplicatePorts = serialPortsUsedByFusionOutputs
                .GroupBy(i => i.Item2)
                .Where(i => i.Count() > 1)
                .Select(g => new DuplicatePortUsage()
                {
                    Port = g.Key,
                    Outputs = g.Select(i => i.Item1).ToList()
                }).ToList();
            return duplicatePorts;
        }

        /// <summary>
        /// Handles axis mapping change notifications by resetting unmapped axis and geometry caches.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">Event arguments.</param>
        private void Output_AxisMappingChanged(object sender, EventArgs e)
        {
            ResetUnmappedAxis();
        }

        /// <summary>
        /// Resets unmapped axis and geometry caches.
        /// </summary>
        private void ResetUnmappedAxis()
        {
            // Clearing the fields makes the next read of UnmappedAxis and UnmappedGeometry rebuild
            // them. HasWarnings is raised too because it reads both.
            _UnmappedAxis = null;
            _UnmappedGeometry = null;
            RaisePropertyChanged(this, nameof(UnmappedAxis));
            RaisePropertyChanged(this, nameof(UnmappedGeometry));
            RaisePropertyChanged(this, nameof(HasWarnings));
        }

        /// <summary>
        /// Built from GetUnmappedAxis on the first read after a reset and reused until
        /// ResetUnmappedAxis runs again. A binding that re-reads after the change notification
        /// receives a new collection instance.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<(MotionTarget, ActuatorRole)> UnmappedAxis => (_UnmappedAxis = _UnmappedAxis ?? new ObservableCollection<(MotionTarget, ActuatorRole)>(this.GetUnmappedAxis()));
        private ObservableCollection<(MotionTarget, ActuatorRole)> _UnmappedAxis = null;

        [JsonIgnore]
        public ObservableCollection<(MotionTarget, ActuatorRole)> UnmappedGeometry => (_UnmappedGeometry = _UnmappedGeometry ?? new ObservableCollection<(MotionTarget, ActuatorRole)>(this.GetUnmappedGeometry()));
        private ObservableCollection<(MotionTarget, ActuatorRole)> _UnmappedGeometry = null;
        /// <summary>
        /// Reading this fills both caches if they are empty and rescans the serial ports on every
        /// call.
        /// </summary>
        public bool HasWarnings => UnmappedAxis.Any() || UnmappedGeometry.Any() || !string.IsNullOrEmpty(DuplicateSerialPortsError);

        private OutputConnectionState connectionState;
        /// <summary>
        /// Set by UpdateState after each lifecycle step; the notification is raised only when the
        /// value actually changes.
        /// </summary>
        public override OutputConnectionState ConnectionState
        {
            get => connectionState;
            set
            {
                if (connectionState == value) return;
                connectionState = value; OnPropertyChanged(nameof(ConnectionState));
            }
        }

        private string comments;

        /// <summary>
        /// These overrides are kept in local fields and excluded from JSON. String setters compare
        /// ordinally, so a change in letter case alone still counts as a change and is notified.
        /// </summary>
        [JsonIgnore]
        public override string Comments
        {
            get => comments;
            set
            {
                if (string.Equals(comments, value, StringComparison.Ordinal)) return;
                comments = value; OnPropertyChanged(nameof(Comments));
            }
        }

        private ImportType importType;

        [JsonIgnore]
        public override ImportType ImportType
        {
            get => importType;
            set
            {
                if (importType == value) return;
                importType = value; OnPropertyChanged(nameof(ImportType));
            }
        }

        private string customName;

        [JsonIgnore]
        public override string CustomName
        {
            get => customName;
            set
            {
                if (string.Equals(customName, value, StringComparison.Ordinal)) return;
                customName = value; OnPropertyChanged(nameof(CustomName));
            }
        }

        private string customNamePattern;

        [JsonIgnore]
        public override string CustomNamePattern
        {
            get => customNamePattern;
            set
            {
                if (string.Equals(customNamePattern, value, StringComparison.Ordinal)) return;
                customNamePattern = value; OnPropertyChanged(nameof(CustomNamePattern));
            }
        }

        /// <summary>
        /// The only serialized member. The property is get-only, so the instance whose
        /// CollectionChanged event was subscribed in the constructor is never replaced.
        /// </summary>
        [JsonPropertyAttribute]
        public ObservableCollection<AggregatedOutput> AggregatedOutputs { get; } = new ObservableCollection<AggregatedOutput>();

        /// <summary>
        /// Defaults to true until a caller sets it.
        /// </summary>
        private bool showOriginalName = true;

        [JsonIgnore]
        public override bool ShowOriginalName
        {
            get => showOriginalName;
            set
            {
                if (showOriginalName == value) return;
                showOriginalName = value; OnPropertyChanged(nameof(ShowOriginalName));
            }
        }

        private string automaticOrigin;

        [JsonIgnore]
        public override string AutomaticOrigin
        {
            get => automaticOrigin;
            set
            {
                if (string.Equals(automaticOrigin, value, StringComparison.Ordinal)) return;
                automaticOrigin = value; OnPropertyChanged(nameof(AutomaticOrigin));
            }
        }

        /// <summary>
        /// Used only in dry run. Before StartInternal sets it, UpdateState's GetValueOrDefault
        /// yields the enum's default value.
        /// </summary>
        private OutputConnectionState? DryRunState;
        private bool isDryRun;
        /// <summary>
        /// Starts empty. Until a start, IsSafetyStopped returns false, IsReadyForLiveMotionData
        /// returns true and GetHeaderControls returns nothing.
        /// </summary>
        private AggregatedOutput[] enabledOutputsAtStart = Array.Empty<AggregatedOutput>();

        /// <inheritdoc/>
        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            // Only snapshot children that report themselves connected are kept alive. A worker is
            // created on first need with the keep-alive flag set, and every call passes the
            // current geometry through SetState(true, ...).
            try
            {
                for (int i = 0; i < enabledOutputsAtStart.Length; i++)
                {
                    AggregatedOutput output = enabledOutputsAtStart[i];
                    if (output.Output.IsConnected)
                    {
                        if (output.Worker == null)
                        {
                            output.Worker = new OutputWorker(output.Output, true, geometryResult);
                        }

                        output.Worker.SetState(true, geometryResult);
                    }
                }
            }
            finally
            {
                // Runs in finally, so the combined state and messages are refreshed even if a
                // worker call throws.
                UpdateState();
            }
        }

        /// <inheritdoc/>
        protected override void StartInternal()
        {
            // In dry run no child is started and the state is forced to Connected. Otherwise the
            // enabled children are copied, so enable changes made during the run take effect only
            // at the next start.
            if (isDryRun)
            {
                enabledOutputsAtStart = Array.Empty<AggregatedOutput>();
                DryRunState = OutputConnectionState.Connected;
            }
            else
            {
                enabledOutputsAtStart = EnabledAggregatedOutputs.ToArray();
            }

            try
            {
                List<Task> tasks = new List<Task>();
                foreach (AggregatedOutput output in enabledOutputsAtStart)
                {
                    // Each child starts on the thread pool. Any previous worker is stopped and
                    // dropped first, so the next keep-alive or update builds a fresh one for this
                    // run.
                    tasks.Add(Task.Run(() =>
                    {
                        try
                        {
                            output.Worker?.Stop();
                            output.Worker = null;
                            output.Output.Start(false);
                        }
                        catch (Exception ex)
                        {
                            // A failure is handled per child and does not abort the others;
                            // WaitAll still blocks until every task has finished.
                            OutputWorker.HandleError(ex, output.Output);
                        }
                    }));
                }

                Task.WaitAll(tasks.ToArray());
            }
            finally
            {
                UpdateState();
            }
        }

        /// <inheritdoc/>
        protected override void UpdateInternal(CompositeGeometryResult geometryResult, OutputSettingsBase currentSettings)
        {
            // Updates are sent only while the combined state is Connected, and only to children
            // that are not marked failed.
            if (ConnectionState != OutputConnectionState.Connected) return;
            try
            {
                for (int i = 0; i < enabledOutputsAtStart.Length; i++)
                {
                    AggregatedOutput output = enabledOutputsAtStart[i];
                    if (!output.Output.IsFailed)
                    {
                        if (output.Worker == null)
                        {
                            // Lazily created worker with the keep-alive flag off; SetState(false,
                            // ...) then hands it the latest geometry each cycle.
                            output.Worker = new OutputWorker(output.Output, false, geometryResult);
                        }

                        output.Worker.SetState(false, geometryResult);
                    }
                }
            }
            finally
            {
                UpdateState();
            }
        }

        /// <inheritdoc />
        public override void StopInternal()
        {
            // In dry run no child was started, so only the simulated state changes to
            // Disconnected.
            if (isDryRun)
            {
                DryRunState = OutputConnectionState.Disconnected;
            }

            List<Task> tasks = new List<Task>();
            // Stops the same snapshot that StartInternal started, in parallel, worker before
            // output. The worker reference is left in place, and StartInternal stops and clears it
            // on the next start.
            foreach (AggregatedOutput output in enabledOutputsAtStart)
            {
                tasks.Add(Task.Run(() =>
                {
                    try
                    {
                        output.Worker?.Stop();
                        output.Output.Stop();
                    }
                    catch (Exception ex)
                    {
                        OutputWorker.HandleError(ex, output.Output);
                    }
                }));
            }

            Task.WaitAll(tasks.ToArray());
            UpdateState();
        }

        /// <inheritdoc />
        public override bool IsReadyForLiveMotionData()
        {
            // Ready only when every snapshot child is set and ready. An empty snapshot, before a
            // start or in dry run, returns true.
            for (int i = 0; i < enabledOutputsAtStart.Length; i++)
            {
                IMotionOutput motionOutput = enabledOutputsAtStart[i].Output;
                if (motionOutput == null || !motionOutput.IsReadyForLiveMotionData())
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc/>
        protected override void Park(OutputSettingsBase settings)
        {
        }

        /// <inheritdoc/>
        protected override void Unpark(CompositeGeometryResult geometryResult, OutputSettingsBase settings)
        {
        }

        /// <summary>
        /// Aggregates and updates the state of all enabled outputs, collecting error messages as needed.
        /// </summary>
        private void UpdateState()
        {
            if (isDryRun)
            {
                ConnectionState = DryRunState.GetValueOrDefault();
            }
            else
            {
                // The combined state is the highest numeric value among the snapshot children's
                // states, or 0 with none. For example, children at values 1 and 3 give 3, so the
                // enum's ordering decides which state dominates.
                ConnectionState = (OutputConnectionState)enabledOutputsAtStart.Select(i => (int)i.Output.ConnectionState)
                    .MaxOrDefault(i => i, 0);

                // Each child's last error becomes a "DisplayName, message" line. The lines are
                // joined with CRLF, and the combined message is cleared when no child reports one.
                // In dry run the message is left untouched.
                List<string> allMessages = new List<string>();
                for (int i = 0; i < enabledOutputsAtStart.Length; i++)
                {
                    AggregatedOutput output = enabledOutputsAtStart[i];
                    if (!string.IsNullOrEmpty(output.Output?.LastErrorMessage))
                    {
                        allMessages.Add($"{output.Output.DisplayName}, {output.Output?.LastErrorMessage}");
                    }
                }

                if (allMessages.Count > 0)
                {
                    LastErrorMessage = string.Join("\r\n", allMessages);
                }
                else
                {
                    LastErrorMessage = null;
                }
            }
        }

        /// <summary>
        /// Determines whether any output in the controller matches the specified type.
        /// </summary>
        /// <param name="type">The type to search for among the controller outputs.</param>
        /// <returns>
        /// True if at least one output is of the specified type; otherwise, false.
        /// </returns>
        internal bool HasControllerType(Type type)
        {
            // Compares exact runtime types, so a subclass of the given type does not match;
            // entries without an output are ignored.
            return AggregatedOutputs.Any(output => output.Output?.GetType() == type);
        }

        /// <summary>
        /// Retrieves header controls from all enabled outputs and returns them as a filtered list.
        /// </summary>
        /// <returns>
        /// An IEnumerable of non-null header controls from all enabled outputs if any exist; otherwise, an empty list.
        /// </returns>
        public IEnumerable<Control> GetHeaderControls()
        {
            // Reads from the start snapshot, so nothing is returned before a start or in dry run.
            // A child returning null counts as empty, null controls are dropped, and every call
            // builds a new collection.
            IEnumerable<Control> controls = enabledOutputsAtStart.SelectMany(i => i.Output.GetHeaderControls()?.Where(b => b != null) ?? Enumerable.Empty<Control>())?.Where(i => i != null)?.ToList();
            return new ObservableCollection<Control>(controls);
        }

        /// <summary>
        /// One shared port and the children reserving it, in collection order; a child that reports
        /// the port twice appears twice.
        /// </summary>
        public class DuplicatePortUsage
        {
            public string Port { get; set; }
            public List<IMotionOutput> Outputs { get; set; } = new List<IMotionOutput>();
        }
    }
}
