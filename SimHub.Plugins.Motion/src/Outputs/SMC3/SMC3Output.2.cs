/*
 * Drives an SMC3 controller over serial through a generic protocol definition instead of
 * hand-built bytes. Port settings are applied before opening, an optional 3-second pause follows a
 * DTR reset, and incoming data is then discarded. BeforeStartingMotion builds the protocol and its
 * update command, and on each refresh UpdateInternal formats three axes with it, writes them and
 * flushes. Errors during an update are reported and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.SMC3.UI;
using Simhub.Plugins.Motion.Models;
using System.Threading;
using SimHub.Plugins.Motion.Outputs.GenericCommon;

namespace SimHub.Plugins.Motion.Outputs.SMC3
{
    public class SMC3Output : SerialOutputBase<SMC3OutputSettings>
    {
        public override Control SettingsControl => new UI.SMC3OutputSettings() { Output = this };
        public override string Name { get; } = "SMC3 controller";
        public override string PreviewIcon { get; } = "/SimHub.Plugins.Motion;component/Ressources/BrandArduino.png";

        public SMC3Output()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);

            Comments = "Preset compatible with https://www.xsimulator.net/community/threads/smc3-arduino-3dof-motor-driver-and-windows-utilities.4957/";
        }

        public GenericProtocolDefinitionV2 ProtocolDefinition { get; private set; }

        public GenericCommand UpdateCommand { get; private set; }

        public override void ResetSetupWarnings()
        {
            this.Settings.ActuatorOrderingSettings.ResetSetupWarnings();
        }

        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            serialPort.BaudRate = 500000;
            // DTR is asserted only when ForceResetAtConnection is set; RTS is always enabled.
            serialPort.DtrEnable = Settings.ForceResetAtConnection;
            serialPort.RtsEnable = true;
        }
        protected override void AfterSerialOpen(ISerialPort serialPort)
        {
            if (Settings.ForceResetAtConnection)
            {
                // Blocks the calling thread for 3 seconds before the discard subscription, only
                // when a reset was requested.
                Thread.Sleep(3000);
            }
            SubscribeDiscardData(serialPort);
        }

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            // Rebuilt on every start, so setting changes apply at the next start; UpdateCommand
            // stays null until this runs, and UpdateInternal depends on it.
            ProtocolDefinition = new GenericProtocolDefinitionV2(true)
            {
                AxisFormat = AxisFormat.Binary,
                AxisResolution = 10,
            };
            UpdateCommand = ProtocolDefinition.AddCommand(ProtocolDefinition.UpdateCommands);
            // The three placeholders match the three axes configured in the settings base.
            UpdateCommand.Command = "[A<Axis1a>][B<Axis2a>][C<Axis3a>]";
            UpdateCommand.CommandDelay = 10;
        }
        public override int RefreshRateMs => 10;
        protected override void UpdateInternal(CompositeGeometryResult geometryResult, SMC3OutputSettings currentSettings)
        {
            try
            {
                // The lambda maps each axis index the command asks for to GetAxisValue; an empty
                // variable list is passed.
                var bytes = UpdateCommand.GetBytes(new ProtcolContext((i) => GetAxisValue(geometryResult, i, currentSettings, true, 0), geometryResult, new List<KeyValuePair<string, object>>()));
                SerialPort.Write(bytes);
                // Flushes the base stream after every frame written.
                SerialPort.BaseStreamFlush();
            }
            catch (Exception e)
            {
                ProcessCommunicationError(e);
                throw;
            }
        }

        protected override void BeforeStoppingMotion()
        {
        }
    }
}
