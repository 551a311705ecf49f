/*
 * Drives a motion device over a serial port by sending command lists from the user-defined
 * protocol at each phase of the output's lifecycle. Before the port opens, the framing and line
 * settings are copied from `GenericSerialOutputSettingsV2`; after it opens, the thread waits
 * `AfterOpenDelay`. The start and stop lists always run around motion, while the idle
 * start/stop/update, connected and disconnect lists run only when `ShowAdvancedPhases` is set.
 * During motion and idle, update commands are throttled per command using a shared stopwatch and a
 * dictionary of last send times. Lifecycle overrides report exceptions through
 * `ProcessCommunicationError` and then rethrow, so the base class still sees the failure.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using TaltaZa.Extensions;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Setup.Review;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.Motion.Outputs.SerialCommon;
using SimHub.Plugins.Motion.Outputs.GenericSerialV2.UI;

namespace SimHub.Plugins.Motion.Outputs.GenericSerialV2
{
    /// <summary>
    /// Generic serial Controller
    /// </summary>
    public class GenericSerialOutputV2 : SerialOutputBase<GenericSerialOutputSettingsV2>
    {
        /// <summary>
        /// Starts at construction; its elapsed seconds give the time base for update throttling.
        /// </summary>
        Stopwatch sw = Stopwatch.StartNew();
        /// <summary>
        /// Last send time, in stopwatch seconds, for each update command; a command with no entry
        /// counts as last sent at 0.
        /// </summary>
        Dictionary<GenericCommand, double> updates = new Dictionary<GenericCommand, double>();
        /// <summary>
        /// Constructor
        /// </summary>
        public GenericSerialOutputV2 ()
        {
            // Both review items are registered as optional for this output.
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Optional);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Optional);
        }
        /// <inheritdoc/>
        public override Control SettingsControl => new UI.GenericSerialOutputSettingsV2() { Output = this };
        /// <inheritdoc/>
        public override string Name => "Generic serial output";
        /// <inheritdoc/>
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandSerial.png";
        /// <inheritdoc/>
        public override void ResetSetupWarnings()
        {
            Settings.ActuatorOrderingSettings.ResetSetupWarnings();
        }
        /// <inheritdoc/>
        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            // The settings enums are cast directly to the `System.IO.Ports` types, so their
            // numeric values must line up with `StopBits`, `Parity` and a data bit count.
            serialPort.StopBits = (StopBits)Settings.SerialStopBits;
            serialPort.DataBits = (int)Settings.DataBits;
            serialPort.Parity = (Parity)Settings.SerialParity;
            serialPort.BaudRate = Settings.BaudRate;
            serialPort.DtrEnable = Settings.DtrEnable;
            serialPort.RtsEnable = Settings.RtsEnable;
            // Read and write timeouts of 10 seconds bound how long a single port call can block.
            serialPort.WriteTimeout = 10000;
            serialPort.ReadTimeout = 10000;
        }
        /// <summary>
        /// Settings reset is not offered for this output.
        /// </summary>
        public override bool CanResetSettings => false;
        /// <inheritdoc/>
        protected override void AfterSerialOpen(ISerialPort serialPort)
        {
            // Blocks the opening thread; with a delay of 0, `Thread.Sleep` only yields the time
            // slice.
            Thread.Sleep(Settings.AfterOpenDelay);
        }
        /// <inheritdoc/>
        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            // Start commands receive the geometry result, so they can include axis values;
            // afterwards the shortest update interval is waited out before updates begin.
            ExecuteCommands(Settings.GenericProtocolDefinition.StartCommands, geometryResult);
            WaitMinUpdateDelay();
        }

        /// <inheritdoc/>
        public override void DataUpdate(PluginManager pluginManager, GameReaderCommon.GameData data)
        {
            // The game data arguments are not used; only the protocol's settings builder is
            // refreshed.
            Settings.GenericProtocolDefinition.SettingsBuilder.DataUpdate(null);
        }

        /// <summary>
        /// Reads serial input until the expected reply shows up in the accumulated text, or fails
        /// after `WaitForDelay` milliseconds.
        /// </summary>
        private void ReadWaitForMessage(GenericCommandWithResponse command, CompositeGeometryResult geometryResult)
        {
            // Waiting happens only when a message is set, the delay is positive and the command
            // requires a reply; otherwise the method returns at once.
            if (!string.IsNullOrWhiteSpace(command.WaitForMessage) && command.WaitForDelay > 0 && command.MustWaitForMessage)
            {

                string properties = "";
                // Builds the expected text from the protocol, the settings properties and, when
                // geometry is given, a per-axis value function; callers in this class pass null
                // geometry.
                var source = command.GetWaitForString(Settings.GenericProtocolDefinition, geometryResult == null ? null : (i => GetAxisValue(geometryResult, i, Settings)),Settings.GenericProtocolDefinition.SettingsBuilder.GetProperties(true).ToList(),geometryResult); 
                DateTime start = DateTime.UtcNow;
                // Text is appended rather than replaced, so a reply split across several reads
                // still matches; for example "O" followed by "K" matches "OK".
                while (!properties.Contains(source))
                {
                    properties += SerialPort.ReadExisting();
                    Thread.Sleep(1);
                    // On timeout the connection is marked failed, the error is recorded, the port
                    // is closed and a `TimeoutException` aborts the command sequence.
                    if ((DateTime.UtcNow - start).TotalMilliseconds > command.WaitForDelay)
                    {
                        OnEvent($"Expected message {command.WaitForMessage} not received on time");
                        ConnectionState = Contracts.OutputConnectionState.Failure;
                        LastErrorMessage = $"Expected message {command.WaitForMessage} not received on time";

                        SerialPort?.Close();
                        throw new TimeoutException($"Expected message {command.WaitForMessage} not received on time");
                    }
                }
            }
        }

        /// <summary>
        /// Sleeps for the smallest `CommandDelay` among the update commands, or not at all when
        /// there are none or that minimum is 0, so a phase change does not follow the last update
        /// sooner than the fastest update interval.
        /// </summary>
        private void WaitMinUpdateDelay()
        {
            var delay = Settings.GenericProtocolDefinition.UpdateCommands.MinOrDefault(i => i.CommandDelay, 0);
            if (delay > 0)
                Thread.Sleep(delay);
        }
        /// <summary>
        /// The settings builder is refreshed before the base start runs, so start commands see
        /// current property values.
        /// </summary>
        protected override void StartInternal()
        {
            Settings.GenericProtocolDefinition.SettingsBuilder.DataUpdate(null);
            base.StartInternal();
        }
        /// <summary>
        /// The tick interval comes from the protocol and depends on whether idle mode is active;
        /// when the protocol returns null, the base rate applies.
        /// </summary>
        public override int RefreshRateMs => Settings.GenericProtocolDefinition.GetIdealWaitDelay(IsIdleStarted()) ?? base.RefreshRateMs;



        /// <inheritdoc/>
        protected override void UpdateInternal(CompositeGeometryResult geometryResult, GenericSerialOutputSettingsV2 currentSettings)
        {
            try
            {
              
                // Each tick sends only the motion update list; the throttling is done in
                // `ExecuteUpdateCommands`.
                ExecuteUpdateCommands(geometryResult, Settings.GenericProtocolDefinition.UpdateCommands);
            }
            catch (Exception Exception)
            {
                ProcessCommunicationError(Exception);
                throw;

            }
        }

        /// <summary>
        /// Sends each non-empty command whose own delay has elapsed since it was last sent and
        /// records the send time.
        /// </summary>
        void ExecuteUpdateCommands(CompositeGeometryResult geometryResult, CommandCollection<GenericCommand> commands)
        {
            try
            {
                // One timestamp is taken for the whole pass, so every command sent in the same
                // tick is stamped with the same time.
                var c = sw.Elapsed.TotalSeconds;
                var refreshRate = RefreshRateMs;
                foreach (var command in commands)
                {
                    if (string.IsNullOrEmpty(command.Command))
                        continue;
                    // A command whose delay equals the tick rate is sent on every tick, so timer
                    // jitter cannot make it skip ticks.
                    bool mustTime = refreshRate == command.CommandDelay;
                    var lastCommandTime = updates.GetValueOrDefault(command, 0);
                    // Example: with `CommandDelay` 20 and the last send at 1.000 s, a tick at
                    // 1.015 s gives 15 ms and is skipped; a tick at 1.020 s gives 20 ms and the
                    // command is sent.
                    if (mustTime || (c - lastCommandTime) * 1000 >= command.CommandDelay)
                    {
                        // Axis values are read with the final flag set to true; the context also
                        // carries the geometry and the current settings properties for the
                        // command's placeholders.
                        var source = command.GetBytes(new ProtcolContext(i => GetAxisValue(geometryResult, i, Settings, true), geometryResult, Settings.GenericProtocolDefinition.SettingsBuilder.GetProperties(true).ToList()));

                        SerialPort.Write(source);
                        // Marks a boundary in the serial log after each command.
                        SerialPort.LogSeparator();
                        updates[command] = c;

                    }


                }
            }
            catch (Exception Exception)
            {
                ProcessCommunicationError(Exception);
                throw;

            }

        }
        /// <inheritdoc/>
        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            // Base errors come first; a missing update command is then added, since without one no
            // motion data would be sent.
            foreach (var item in base.GetOutputConfigurationErrorsInternal(ignoreAxisAssignment))
            {
                yield return item;
            }
            if (!Settings.GenericProtocolDefinition.HasUpdateCommand)
            {
                yield return "No update command has been configured";
            }
        }
        protected override void BeforeStoppingMotion()
        {
            try
            {
                // Waits out the shortest update interval so the stop commands do not collide with
                // the last update; stop commands get no geometry.
                WaitMinUpdateDelay();
 
                ExecuteCommands(Settings.GenericProtocolDefinition.StopCommands, null);
            }
            catch (Exception Exception)
            {
                ProcessCommunicationError(Exception);
                throw;

            }

        }

        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            try
            {
                // The base keep-alive runs first; idle update commands are added only when
                // advanced phases are enabled and are throttled like the motion updates.
                base.KeepAliveInternal(geometryResult);

               
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    ExecuteUpdateCommands(geometryResult, Settings.GenericProtocolDefinition.IdleUpdateCommands);

                }
               
            }
            catch (Exception Exception)
            {
                ProcessCommunicationError(Exception);
                throw;

            }
        }

        protected override void BeforeStoppingIdle()
        {
            try
            {

                // Idle stop commands run only with advanced phases on and get no geometry.
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                    ExecuteCommands(Settings.GenericProtocolDefinition.IdleStopCommands, null);

                }
              
            }
            catch (Exception Exception)
            {
                ProcessCommunicationError(Exception);
                throw;

            }
        }

        protected override void BeforeStartingIdle(CompositeGeometryResult geometryResult)
        {
            try
            {

                // Idle start commands receive the current geometry, so they can include axis
                // values.
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                    ExecuteCommands(Settings.GenericProtocolDefinition.IdleStartCommands, geometryResult);
                   
                }
            }
            catch (Exception Exception)
            {
                ProcessCommunicationError(Exception);
                throw;

            }
        }
        public override void BeforeStopping()
        {
            try
            {
                
                // Disconnect commands run before the output stops, only with advanced phases on.
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();

                    ExecuteCommands(Settings.GenericProtocolDefinition.DisconnectCommands, null);
                }
            }
            catch (Exception Exception)
            {
                ProcessCommunicationError(Exception);
                throw;

            }
        }
        public override void AfterStarting()
        {
            try
            {
                // Connected commands run after start-up, only with advanced phases on and without
                // geometry.
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                  
                    ExecuteCommands(Settings.GenericProtocolDefinition.ConnectedCommands, null);
                }
            }
            catch (Exception Exception)
            {
                ProcessCommunicationError(Exception);
                throw;

            }
        }
        void ExecuteCommands(IEnumerable<GenericCommandWithResponse> commandList, CompositeGeometryResult geometryResult)
        {
            // Casts to the base command type so both overloads share one loop; reply handling is
            // restored by the type check inside it.
            ExecuteCommands(commandList.Cast<GenericCommand>(),geometryResult);

        }
        void ExecuteCommands(IEnumerable<GenericCommand> commandList, CompositeGeometryResult geometryResult)
        {
            foreach (var command in commandList)
            {
                // Commands with empty text are skipped entirely, including their delay.
                if (string.IsNullOrEmpty(command.Command))
                    continue;
                // Each command's delay is slept before it is sent, so a delay on the first command
                // also holds off the whole list.
                Thread.Sleep(command.CommandDelay);

                // With null geometry the axis value function is null as well, so axis placeholders
                // have no source.
                var source = command.GetBytes(new ProtcolContext(geometryResult == null ? null : (i => GetAxisValue(geometryResult, i, Settings, true)), geometryResult ,Settings.GenericProtocolDefinition.SettingsBuilder.GetProperties(true).ToList()));

                SerialPort.Write(source);
                SerialPort.LogSeparator();
                // Only commands that can carry a reply are waited on; if the reply never comes,
                // the timeout aborts the rest of the list.
                if (command is GenericCommandWithResponse withResponse)
                {
                    ReadWaitForMessage(withResponse, null);
                }
            }



        }


    }
}
