/*
 * Base for serial motion outputs whose bytes come from a GenericProtocolDefinitionV2 and whose
 * port settings come from each subclass. Opening the port applies the subclass configuration and
 * then fixed timeouts. Starting motion sends each start command in turn and can block until an
 * expected reply arrives. Updates then send the update commands, each throttled by a per-command
 * last-send time. Stopping waits, then sends the stop commands without geometry. If an expected
 * reply does not arrive in time, the connection is marked failed, the port is closed and a
 * TimeoutException is thrown.
 */
using GameReaderCommon;
using SimHub.Plugins.Motion.DataDefinition;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.HAAR1.UI;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.Motion.Setup.Tests;
using SimHub.Plugins.Motion.Outputs.GenericSerialV2.UI;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Serial;
using TaltaZa.Wpf.View.Controls.Behaviors;
using TaltaZa.Extensions;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Contracts;
using System.Windows.Media.Effects;
using System.Security.Cryptography;

namespace SimHub.Plugins.Motion.Outputs.GenericSerialV2
{
    public abstract class GenericSerialOutputV2Base : SerialOutputBase<GenericSerialOutputSettingsV2Base>
    {
        public abstract GenericProtocolDefinitionV2 Definition { get; }

        public abstract void ConfigurePort(ISerialPort serialPort);

        public GenericSerialOutputV2Base()
        {
            // Connection review is required and mapping review is optional.
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Optional);
        }

        public override void DataUpdate(PluginManager pluginManager, GameData data)
        {
            // Game data is ignored; the settings builder is refreshed with null.
            Definition.SettingsBuilder.DataUpdate(null);
        }

        /// <summary>
        /// Each read creates a new settings control bound to this output.
        /// </summary>
        public override Control SettingsControl => new UI.GenericSerialOutputSettingsV2Base { Output = this };

        public override string Name => "Generic serial output";

        /// <summary>
        /// Keyed by command instance. A command with no entry reads as DateTime.MinValue, so its
        /// first send is never throttled.
        /// </summary>
        private Dictionary<GenericCommand, DateTime> updates = new Dictionary<GenericCommand, DateTime>();

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandSerial.png";

        public override void ResetSetupWarnings()
        {
            Settings.ActuatorOrderingSettings.ResetSetupWarnings();
        }

        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            ConfigurePort(serialPort);

            // These run after ConfigurePort, so any timeouts a subclass sets there are
            // overwritten.
            serialPort.WriteTimeout = 2000;
            serialPort.ReadTimeout = 10000;
        }

        public override bool CanResetSettings => true;

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            foreach (var command in Definition.StartCommands)
            {
                var message = command.GetBytes(new ProtcolContext(i => GetAxisValue(geometryResult, i, Settings, false), geometryResult, Definition.SettingsBuilder.GetProperties().ToList()));
                SerialPort.Write(message);
                // The delay comes after the write here, giving the device time before its reply is
                // read.
                Thread.Sleep(command.CommandDelay);
                ReadWaitForMessage(command, geometryResult);
            }
            // Keeps the first update from following the last start command sooner than the
            // shortest update delay.
            WaitMinUpdateDelay();
        }

        void ReadWaitForMessage(GenericCommandWithResponse command, CompositeGeometryResult geometryResult)
        {
            // Waiting happens only when there is a non-blank message, a positive delay and
            // MustWaitForMessage is set.
            if (!string.IsNullOrWhiteSpace(command.WaitForMessage) && command.WaitForDelay > 0 && command.MustWaitForMessage)
            {
                var buffer = "";
                // A null geometry, as on the stop path, passes a null axis getter.
                var expected = command.GetWaitForString(Definition, geometryResult == null ? null : i => GetAxisValue(geometryResult, i, Settings, false), Definition.SettingsBuilder.GetProperties().ToList(),geometryResult);
                DateTime start = DateTime.UtcNow;
                // The whole accumulated buffer is searched, so a reply split across several reads
                // still matches. For example, with WaitForDelay 500 the loop polls about every
                // millisecond and fails once 500 ms have passed without a match.
                while (!buffer.Contains(expected))
                {
                    buffer += SerialPort.ReadExisting();
                    Thread.Sleep(1);
                    if ((DateTime.UtcNow - start).TotalMilliseconds > command.WaitForDelay)
                    {
                        OnEvent("Expected message " + command.WaitForMessage + " not received on time");
                        ConnectionState = OutputConnectionState.Failure;
                        LastErrorMessage = "Expected message " + command.WaitForMessage + " not received on time";
                        // The port is closed before the exception propagates.
                        SerialPort?.Close();
                        throw new TimeoutException("Expected message " + command.WaitForMessage + " not received on time");
                    }
                }
            }
        }

        private void WaitMinUpdateDelay()
        {
            // With no update commands the delay is 0 and there is no sleep. With delays of 4 and
            // 10 it sleeps 4 ms.
            var delay = Definition.UpdateCommands.MinOrDefault(i => i.CommandDelay, 0);
            if (delay > 0)
            {
                Thread.Sleep(delay);
            }
        }

        protected override void StartInternal()
        {
            // The builder is refreshed before the base start sequence uses its properties.
            Definition.SettingsBuilder.DataUpdate(null);
            base.StartInternal();
        }

        /// <summary>
        /// For a single command the delay is used but never below 1 ms: a delay of 0 gives 1 ms and
        /// 4 gives 4 ms. Otherwise the base rate applies.
        /// </summary>
        public override int RefreshRateMs => Definition.UpdateCommands.Count == 1 ? Math.Max(1, Definition.UpdateCommands[0].CommandDelay) : base.RefreshRateMs;

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, GenericSerialOutputSettingsV2Base currentSettings)
        {
            try
            {
                var now = DateTime.UtcNow;
                // A single command is sent every cycle because RefreshRateMs already paces it by
                // its own delay.
                var overallMode = Definition.UpdateCommands.Count == 1;
                foreach (var command in Definition.UpdateCommands)
                {
                    var passthroughData = updates.GetValueOrDefault(command, DateTime.MinValue);
                    // With several commands, each is sent only once its own delay has passed. A 20
                    // ms command is skipped on the cycles in between while shorter ones go out.
                    if (overallMode || (now - passthroughData).TotalMilliseconds >= command.CommandDelay)
                    {
                        var message = command.GetBytes(new ProtcolContext(i => GetAxisValue(geometryResult, i, Settings, true), geometryResult, Definition.SettingsBuilder.GetProperties().ToList()));
                        SerialPort.Write(message);
                        // The time is taken after the write rather than reusing `now`, so slow
                        // writes push the next send later.
                        updates[command] = DateTime.UtcNow;
                    }
                }
            }
            catch (Exception e)
            {
                // The error is reported before being rethrown to the caller.
                ProcessCommunicationError(e);
                throw;
            }
        }

        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            foreach(var error in base.GetOutputConfigurationErrorsInternal(ignoreAxisAssignment))
            {
                yield return error;
            }
            // A definition without an update command is reported as a configuration error
            // alongside the base errors.
            if (!Definition.HasUpdateCommand)
                yield return "No update command has been configured";
        }

        protected override void BeforeStoppingMotion()
        {
            // Lets the last update settle for at least the shortest update delay before stop
            // commands go out.
            WaitMinUpdateDelay();
            foreach (var command in Definition.StopCommands)
            {
                // Unlike start commands, stop commands sleep before writing.
                Thread.Sleep(command.CommandDelay);
                // No geometry or axis getter is available when stopping, so both are passed as
                // null.
                var message = command.GetBytes(new ProtcolContext(null, null, Definition.SettingsBuilder.GetProperties().ToList()));
                SerialPort.Write(message);
                ReadWaitForMessage(command, null);
            }
        }
    }
}
