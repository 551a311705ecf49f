/*
 * Drives a motion controller over a serial port using a user-defined generic protocol whose
 * command lists are written at each lifecycle phase: start, stop, connected, disconnect, idle
 * start and idle stop, plus update commands on every refresh. Port settings are applied before
 * opening, and the thread then sleeps a configured delay before anything is sent. Each update
 * command carries its own minimum interval, tracked against a shared stopwatch in a per-command
 * dictionary. Commands that expect a response can block, polling the port until an expected string
 * arrives, or close the port and throw on timeout. Most phase methods pass errors to
 * ProcessCommunicationError and then rethrow.
 */
using System;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Deployment.Comparison;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.GenericSerialV2.UI;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.Motion.Utils;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using TaltaZa.Extensions;
using SimHub.Plugins.Motion.Utils.Extensions;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Base;
using SimHub.Plugins.Motion.Setup.Review.Checkers;
using GameReaderCommon;

namespace SimHub.Plugins.Motion.Outputs.GenericSerialV2
{
    public class GenericSerialOutputV2 : SerialOutputBase<GenericSerialOutputSettingsV2>
    {
        public GenericSerialOutputV2()
        {
            // Both review checks are registered as optional for this output type.
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Optional);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Optional);
        }

        /// <summary>
        /// Monotonic clock started at construction; its elapsed seconds are the timestamps stored
        /// in updates.
        /// </summary>
        Stopwatch sw = Stopwatch.StartNew();

        /// <summary>
        /// Last send time in stopwatch seconds for each update command. A missing entry reads as 0,
        /// so a command is first sent once the time since construction reaches its CommandDelay.
        /// </summary>
        Dictionary<GenericCommand, double> updates = new Dictionary<GenericCommand, double>();

        #region Properties

        public override Control SettingsControl
        {
            get
            {
                // A new settings control is built on every read of the property, bound to this
                // output.
                return new UI.GenericSerialOutputSettingsV2
                {
                    Output = this
                };
            }
        }

        public override string Name => "Generic serial output";
        public override string PreviewIcon => @"/SimHub.Plugins.Motion;component/Ressources/BrandSerial.png";

        public override void ResetSetupWarnings()
        {
            Settings.ActuatorOrderingSettings.ResetSetupWarnings();
        }

        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            // Stored settings are cast to the port's enum and int types here, before the port
            // opens, so the opened port already uses them.
            serialPort.StopBits = (StopBits)Settings.SerialStopBits;
            serialPort.DataBits = (int)Settings.DataBits;
            serialPort.Parity = (Parity)Settings.SerialParity;

            serialPort.BaudRate = Settings.BaudRate;
            serialPort.DtrEnable = Settings.DtrEnable;
            serialPort.RtsEnable = Settings.RtsEnable;

            // Prevent infinite wait in graceful shutdown
            serialPort.WriteTimeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds;
            serialPort.ReadTimeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds;
        }

        public override bool CanResetSettings => false;

        protected override void AfterSerialOpen(ISerialPort serialPort)
        {
            // Blocks the calling thread for AfterOpenDelay milliseconds before any command can be
            // written.
            Thread.Sleep(Settings.AfterOpenDelay);
        }

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            // Send configuration commands
            ExecuteCommands(Settings.GenericProtocolDefinition.StartCommands, geometryResult);
            // At least the shortest update interval separates the last start command from the
            // first update.
            WaitMinUpdateDelay();
        }

        public override void DataUpdate(PluginManager pluginManager, GameData data)
        {
            // Refreshes the settings-builder properties on each game data update; ExecuteCommands,
            // ExecuteUpdateCommands and ReadWaitForMessage read these properties when building
            // bytes and expected strings.
            Settings.GenericProtocolDefinition.SettingsBuilder.DataUpdate();
        }

        private void ReadWaitForMessage(GenericCommandWithResponse command, CompositeGeometryResult geometryResult)
        {
            // Waiting happens only if a message is set, the delay is positive and the flag is on;
            // otherwise the method returns at once.
            if (!string.IsNullOrWhiteSpace(command.WaitForMessage) && command.WaitForDelay > 0 && command.MustWaitForMessage)
            {
                string currentMessage = string.Empty;
                // Axis values feed the expected string only when geometry is given;
                // ExecuteCommands always passes null here.
                string expectedString = command.GetWaitForString(Settings.GenericProtocolDefinition, geometryResult != null ? i => GetAxisValue(geometryResult, i, Settings, false, 0d) : default(Func<int, double>), Settings.GenericProtocolDefinition.SettingsBuilder.GetProperties().ToList(), geometryResult);
                // Holds the start of the wait; elapsed time since it is compared with
                // WaitForDelay.
                var waitUntil = DateTime.UtcNow;

                // All text read so far is concatenated and searched, so a match split across reads
                // still counts, e.g. "O" then "K\r\n" gives "OK\r\n", which contains "OK".
                while (!currentMessage.Contains(expectedString))
                {
                    currentMessage += SerialPort.ReadExisting();
                    Thread.Sleep(1);
                    // With WaitForDelay 500, once more than 500 ms pass without a match, the
                    // failure is recorded, the port is closed and a TimeoutException ends the
                    // calling phase.
                    if ((DateTime.UtcNow - waitUntil).TotalMilliseconds > command.WaitForDelay)
                    {
                        OnEvent($"Expected message {command.WaitForMessage} not received on time");
                        ConnectionState = OutputConnectionState.Failure;
                        LastErrorMessage = $"Expected message {command.WaitForMessage} not received on time";
                        SerialPort?.Close();
                        throw new TimeoutException($"Expected message {command.WaitForMessage} not received on time");
                    }
                }
            }
        }

        private void WaitMinUpdateDelay()
        {
            // Smallest CommandDelay among update commands, or 0 when there are none; delays of 20
            // and 50 give a 20 ms sleep.
            var delay = Settings.GenericProtocolDefinition.UpdateCommands.MinOrDefault(i => i.CommandDelay, 0);
            if (delay > 0)
            {
                Thread.Sleep(delay);
            }
        }

        protected override void StartInternal()
        {
            // Settings properties are refreshed before the base start so the first commands use
            // current values.
            Settings.GenericProtocolDefinition.SettingsBuilder.DataUpdate();
            base.StartInternal();
        }

        /// <summary>
        /// The protocol's ideal delay depends on whether idle mode is running; a null result falls
        /// back to the base rate.
        /// </summary>
        public override int RefreshRateMs => Settings.GenericProtocolDefinition.GetIdealWaitDelay(IsIdleStarted()) ?? base.RefreshRateMs;

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, GenericSerialOutputSettingsV2 currentSettings)
        {
            try
            {
                ExecuteUpdateCommands(geometryResult, Settings.GenericProtocolDefinition.UpdateCommands);
            }
            catch (Exception exception)
            {
                ProcessCommunicationError(exception);
                throw;
            }
        }

        private void ExecuteUpdateCommands(CompositeGeometryResult geometryResult, CommandCollection<GenericCommand> commands)
        {
            try
            {
                // One timestamp is taken per pass, so every command sent in this pass records the
                // same time.
                var now = sw.Elapsed.TotalSeconds;
                var refreshRateMs = RefreshRateMs;

                foreach (var cmd in commands)
                {
                    if (!string.IsNullOrEmpty(cmd.Command))
                    {
                        // Example: refresh 10 ms and a command with delay 50 last sent at 1.000 s;
                        // at 1.030 s, 30 ms is under 50 and it is skipped; at 1.050 s it is sent.
                        // A command whose delay equals the refresh rate is sent every pass.
                        var shouldUpdate = refreshRateMs == cmd.CommandDelay // Always refresh at main refresh rate
                            || ((now - updates.GetValueOrDefault(cmd, 0)) * 1000 >= cmd.CommandDelay);

                        if (shouldUpdate)
                        {
                            // Bytes are rebuilt on every send from the current geometry and
                            // settings properties.
                            var cdata = cmd.GetBytes(new ProtcolContext(i => GetAxisValue(geometryResult, i, Settings, true, 0d), geometryResult, Settings.GenericProtocolDefinition.SettingsBuilder.GetProperties().ToList()));
                            SerialPort.Write(cdata);
                            SerialPort.LogSeparator();
                            // The time is stored only after the write returns, so a failed write
                            // leaves the old time and the command stays due on the next pass.
                            updates[cmd] = now;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ProcessCommunicationError(exception);
                throw;
            }
        }

        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            foreach (var errorMessage in base.GetOutputConfigurationErrorsInternal(ignoreAxisAssignment))
            {
                yield return errorMessage;
            }

            // A protocol without any update command is reported as a configuration error after the
            // base checks.
            if (!Settings.GenericProtocolDefinition.HasUpdateCommand)
                yield return "No update command has been configured";
        }

        protected override void BeforeStoppingMotion()
        {
            try
            {
                // Waiting first keeps stop commands at least one update interval after the last
                // update.
                WaitMinUpdateDelay();
                // Send configuration commands
                ExecuteCommands(Settings.GenericProtocolDefinition.StopCommands, null);
            }
            catch (Exception exception)
            {
                ProcessCommunicationError(exception);
                throw;
            }
        }

        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            try
            {
                base.KeepAliveInternal(geometryResult);

                // Idle update commands are sent only with advanced phases enabled; otherwise
                // keep-alive is just the base behaviour.
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    ExecuteUpdateCommands(geometryResult, Settings.GenericProtocolDefinition.IdleUpdateCommands);
                }
            }
            catch (Exception exception)
            {
                ProcessCommunicationError(exception);
                throw;
            }
        }

        protected override void BeforeStoppingIdle()
        {
            try
            {
                // The idle stop, idle start, disconnect and connected lists all run only when
                // advanced phases are enabled, each after the minimum update delay.
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                    ExecuteCommands(Settings.GenericProtocolDefinition.IdleStopCommands, null);
                }
            }
            catch (Exception exception)
            {
                ProcessCommunicationError(exception);
                throw;
            }
        }

        protected override void BeforeStartingIdle(CompositeGeometryResult geometryResult)
        {
            try
            {
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                    ExecuteCommands(Settings.GenericProtocolDefinition.IdleStartCommands, geometryResult);
                }
            }
            catch (Exception exception)
            {
                ProcessCommunicationError(exception);
                throw;
            }
        }

        public override void BeforeStopping()
        {
            try
            {
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                    ExecuteCommands(Settings.GenericProtocolDefinition.DisconnectCommands, null);
                }
            }
            catch (Exception exception)
            {
                ProcessCommunicationError(exception);
                throw;
            }
        }

        public override void AfterStarting()
        {
            try
            {
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                    ExecuteCommands(Settings.GenericProtocolDefinition.ConnectedCommands, null);
                }
            }
            catch (Exception exception)
            {
                ProcessCommunicationError(exception);
                throw;
            }
        }

        private void ExecuteCommands(IEnumerable<GenericCommandWithResponse> commandList, CompositeGeometryResult geometryResult)
        {
            // Commands are passed on as their base type; the loop checks each one's runtime type
            // to decide whether to wait for a reply.
            ExecuteCommands(commandList.Cast<GenericCommand>(), geometryResult);
        }
        private void ExecuteCommands(IEnumerable<GenericCommand> commandList, CompositeGeometryResult geometryResult)
        {
            foreach (GenericCommand command in commandList)
            {
                // Commands with empty text are skipped entirely, including their delay and any
                // response wait.
                if (!string.IsNullOrEmpty(command.Command))
                {
                    // Here CommandDelay is a sleep before each send, unlike update commands, where
                    // it is the minimum interval between sends.
                    System.Threading.Thread.Sleep(command.CommandDelay);
                    var cdata = command.GetBytes(new ProtcolContext(geometryResult != null ? i => GetAxisValue(geometryResult, i, Settings, true, 0d) : default(Func<int, double>), geometryResult, Settings.GenericProtocolDefinition.SettingsBuilder.GetProperties().ToList()));
                    SerialPort.Write(cdata);
                    SerialPort.LogSeparator();

                    // Response waits always receive null geometry, so expected strings cannot
                    // contain axis values.
                    if ((command is GenericCommandWithResponse withResponse))
                    {
                        ReadWaitForMessage(withResponse, null);
                    }
                }
            }
        }

        #endregion

    }
}
