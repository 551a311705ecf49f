/*
 * Drives a three-axis serial controller through the generic command protocol. The port is
 * configured before opening and, optionally, given a 3-second settle time after opening.
 * BeforeStartingMotion then builds a binary protocol definition and one update command template.
 * UpdateInternal fills that template with axis values on every call, then writes and flushes it.
 * UpdateCommand stays null until BeforeStartingMotion has run, so updates depend on that order.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.SMC3.UI;
using SimHub.Plugins.Motion.Setup.Review;
using TaltaZa.Extensions;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.SMC3
{
    public class SMC3Output : SerialOutputBase<SMC3OutputSettings>
    {
        public SMC3Output()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);
            Comments = "Preset compatible with https://www.xsimulator.net/community/threads/smc3-arduino-3dof-motor-driver-and-windows-utilities.4957/";
        }

        public override Control SettingsControl => new UI.SMC3OutputSettings { Output = this };

        public override string Name => "SMC3 controller";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandArduino.png";

        public GenericProtocolDefinitionV2 ProtocolDefinition { get; private set; }

        public GenericCommand UpdateCommand { get; private set; }

        public override void ResetSetupWarnings()
        {
            Settings.ActuatorOrderingSettings.ResetSetupWarnings();
        }

        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            serialPort.BaudRate = 500000;
            // DTR follows ForceResetAtConnection, while RTS is always enabled.
            serialPort.DtrEnable = Settings.ForceResetAtConnection;
            serialPort.RtsEnable = true;
        }

        protected override void AfterSerialOpen(ISerialPort serialPort)
        {
            if (Settings.ForceResetAtConnection)
            {
                // Blocks the calling thread for 3 seconds, only when the reset option is on,
                // before the data subscription is made.
                Thread.Sleep(3000);
            }
            SubscribeDiscardData(serialPort);
        }

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            // Rebuilt on every motion start, so each run gets a fresh definition and command; axes
            // are sent in binary with resolution 10.
            ProtocolDefinition = new GenericProtocolDefinitionV2(true)
            {
                AxisFormat = AxisFormat.Binary,
                AxisResolution = 10
            };
            UpdateCommand = ProtocolDefinition.AddCommand(ProtocolDefinition.UpdateCommands);
            // The template names three axis placeholders, matching the 3 passed to the base by
            // SMC3OutputSettings.
            UpdateCommand.Command = "[A<Axis1a>][B<Axis2a>][C<Axis3a>]";
            UpdateCommand.CommandDelay = 10;
        }

        /// <summary>
        /// Equals the update command's 10 ms CommandDelay.
        /// </summary>
        public override int RefreshRateMs
        {
            get { return 10; }
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, SMC3OutputSettings currentSettings)
        {
            try
            {
                // The lambda lets the command fetch each axis value by index when it needs it; no
                // extra key-value parameters are supplied.
                var message = UpdateCommand.GetBytes(
                    new ProtcolContext(
                        i => GetAxisValue(geometryResult, i, currentSettings),
                        geometryResult,
                        new List<KeyValuePair<string, object>>()));
                SerialPort.Write(message);
                SerialPort.BaseStreamFlush();
            }
            catch (Exception ex)
            {
                ProcessCommunicationError(ex);
                throw;
            }
        }

        /// <summary>
        /// Left empty: nothing is sent to the controller when motion stops.
        /// </summary>
        protected override void BeforeStoppingMotion()
        {
        }
    }
}
