/*
 * Base for serial motion outputs whose wire format comes entirely from a
 * GenericProtocolDefinitionV2. Opening the port applies the subclass's ConfigurePort and then
 * fixed timeouts. Starting motion sends each start command, waits its delay and optionally a
 * response, and then waits the shortest update delay. Each update tick sends the update commands,
 * each throttled by its own last-send time kept in a shared dictionary. Stopping waits again and
 * then sends the stop commands. A response wait that runs out marks the connection failed, closes
 * the port and throws.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using GameReaderCommon;
using SerialDash;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.GenericSerialV2.UI;
using SimHub.Plugins.Motion.Setup.Review;
using TaltaZa.Extensions;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.GenericSerialV2
{
    public abstract class GenericSerialOutputV2Base : SerialOutputBase<GenericSerialOutputSettingsV2Base>
    {
        public abstract GenericProtocolDefinitionV2 Definition { get; }

        public abstract void ConfigurePort(ISerialPort serialPort);

        /// <summary>
        /// Keyed by command instance; a missing entry reads as DateTime.MinValue, so each command
        /// is sent on its first tick.
        /// </summary>
        private Dictionary<GenericCommand, DateTime> updates = new Dictionary<GenericCommand, DateTime>();

        public GenericSerialOutputV2Base()
        {
            // Connection review is required before use, while mapping review is optional.
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Optional);
        }

        public override void DataUpdate(PluginManager pluginManager, GameData data)
        {
            // The settings builder is refreshed on every game data update so GetProperties sees
            // current values.
            this.Definition.SettingsBuilder.DataUpdate();
        }

        /// <summary>
        /// Each access builds a new settings control bound to this output.
        /// </summary>
        public override Control SettingsControl => new UI.GenericSerialOutputSettingsV2Base { Output = this };

        public override string Name => "Generic serial output";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandSerial.png";

        public override void ResetSetupWarnings()
        {
            this.Settings.ActuatorOrderingSettings.ResetSetupWarnings();
        }

        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            this.ConfigurePort(serialPort);
            // The timeouts are set after ConfigurePort, so these two values win over anything a
            // subclass sets there.
            serialPort.WriteTimeout = 2000;
            serialPort.ReadTimeout = 10000;
        }

        public override bool CanResetSettings => true;

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            foreach (var command in this.Definition.StartCommands)
            {
                // Start commands read axis values without the extra true flag that UpdateInternal
                // passes to GetAxisValue.
                var bytes = command.GetBytes(new ProtcolContext(i => this.GetAxisValue(geometryResult, i, this.Settings), geometryResult, this.Definition.SettingsBuilder.GetProperties(true).ToList()));
                this.SerialPort.Write(bytes);
                // The delay comes after the write and before any response is read.
                Thread.Sleep(command.CommandDelay);
                this.ReadWaitForMessage(command, geometryResult);
            }

            // A pause follows the last start command so the first update frame comes at least the
            // shortest update delay later.
            this.WaitMinUpdateDelay();
        }

        private void ReadWaitForMessage(GenericCommandWithResponse command, CompositeGeometryResult geometryResult)
        {
            // A response is awaited only when a message is set, the timeout is positive and
            // MustWaitForMessage is true; otherwise the command is fire-and-forget.
            if (!string.IsNullOrWhiteSpace(command.WaitForMessage) && command.WaitForDelay > 0 && command.MustWaitForMessage)
            {
                // Waiting for response
                string message = "";
                // The expected string can depend on axis values; with no geometry, as for stop
                // commands, the axis accessor is null.
                var responseToWaitFor = command.GetWaitForString(this.Definition, geometryResult == null ? null : (i => this.GetAxisValue(geometryResult, i, this.Settings)), this.Definition.SettingsBuilder.GetProperties(true).ToList(), geometryResult);

                var start = DateTime.UtcNow;
                // Reads are accumulated and matched with Contains, so a reply split across reads
                // or mixed with other bytes still matches.
                while (!message.Contains(responseToWaitFor))
                {
                    message += this.SerialPort.ReadExisting();
                    Thread.Sleep(1);
                    // For example, with WaitForDelay 500 the loop polls about every millisecond
                    // and gives up once more than 500 ms have passed without a match.
                    if ((DateTime.UtcNow - start).TotalMilliseconds > command.WaitForDelay)
                    {
                        this.OnEvent($"Expected message {command.WaitForMessage} not received on time");
                        this.ConnectionState = OutputConnectionState.Failure;
                        this.LastErrorMessage = $"Expected message {command.WaitForMessage} not received on time";
                        // The port is closed before throwing so a failed handshake does not leave
                        // it open.
                        this.SerialPort?.Close();
                        throw new TimeoutException($"Expected message {command.WaitForMessage} not received on time");
                    }
                }
            }
        }

        private void WaitMinUpdateDelay()
        {
            var minDelay = this.Definition.UpdateCommands.MinOrDefault(i => i.CommandDelay);
            // The sleep happens only for a positive minimum; with no update commands, the
            // extension's default decides.
            if (minDelay > 0)
            {
                Thread.Sleep(minDelay);
            }
        }

        protected override void StartInternal()
        {
            this.Definition.SettingsBuilder.DataUpdate();
            base.StartInternal();
        }

        public override int RefreshRateMs
        {
            get
            {
                if (this.Definition.UpdateCommands.Count == 1)
                {
                    //the loop delay is managed by the protocol so we don't need to :-)
                    return Math.Max(1, this.Definition.UpdateCommands[0].CommandDelay);
                }

                return base.RefreshRateMs;
            }
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, GenericSerialOutputSettingsV2Base currentSettings)
        {
            try
            {
                var now = DateTime.UtcNow;
                var singleCommand = this.Definition.UpdateCommands.Count == 1;
                foreach (var command in this.Definition.UpdateCommands)
                {
                    var lastUpdate = this.updates.GetValueOrDefault(command, DateTime.MinValue);
                    // A sole command is sent every tick because the loop already runs at its
                    // delay; with several, each is sent only once its own delay has passed since
                    // its last send, e.g. a 20 ms command last sent at t=0 is skipped at t=15.
                    if (singleCommand || (now - lastUpdate).TotalMilliseconds >= command.CommandDelay)
                    {
                        var bytes = command.GetBytes(new ProtcolContext(i => this.GetAxisValue(geometryResult, i, this.Settings, true), geometryResult, this.Definition.SettingsBuilder.GetProperties(true).ToList()));
                        this.SerialPort.Write(bytes);

                        // The timestamp is taken after the write, so the time spent writing counts
                        // toward the next interval.
                        this.updates[command] = DateTime.UtcNow;
                    }
                }

            }
            catch (Exception e)
            {
                // The error is reported here and then rethrown so the caller still sees the
                // failure.
                this.ProcessCommunicationError(e);
                throw;
            }
        }

        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            foreach (var error in base.GetOutputConfigurationErrorsInternal(ignoreAxisAssignment))
            {
                yield return error;
            }

            if (!this.Definition.HasUpdateCommand)
            {
                // A definition without any update command is reported as a configuration error,
                // next to the base errors.
                yield return "No update command has been configured";
            }
        }

        protected override void BeforeStoppingMotion()
        {
            // This pause keeps the first stop command from following the last update frame too
            // closely.
            this.WaitMinUpdateDelay();

            foreach (var command in this.Definition.StopCommands)
            {
                // Stop commands sleep before writing, unlike start commands, which sleep after.
                Thread.Sleep(command.CommandDelay);
                var bytes = command.GetBytes(new ProtcolContext(null, null, this.Definition.SettingsBuilder.GetProperties(true).ToList()));
                this.SerialPort.Write(bytes);
                this.ReadWaitForMessage(command, null);
            }
        }
    }
}
