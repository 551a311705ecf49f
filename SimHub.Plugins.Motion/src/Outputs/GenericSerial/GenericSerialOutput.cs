/*
 * Sends motion data to a serial device using a protocol that the user defines in the settings. The
 * serial base class calls its hooks: BeforeSerialOpen copies framing, speed and handshake lines
 * onto the port; AfterSerialOpen discards incoming data and waits AfterOpenDelay milliseconds;
 * BeforeStartingMotion writes the start command and waits; UpdateInternal writes update frames no
 * faster than the update command's delay; BeforeStoppingMotion waits, then writes the stop
 * command. Every frame is built by the protocol definition from a ProtcolContext that gives axis
 * values by index.
 */
using System;
using System.IO.Ports;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.GenericSerial.UI;
using SimHub.Plugins.Motion.Outputs.SerialCommon;
using SimHub.Plugins.Motion.Setup.Review;

namespace SimHub.Plugins.Motion.Outputs.GenericSerial
{
    public class GenericSerialOutput : SerialOutputBase<GenericSerialOutputSettings>
    {
        public GenericSerialOutput()
        {
            // Both review steps are registered as optional, so setup does not require them for
            // this output.
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Optional);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Optional);
        }

        public override Control SettingsControl => new UI.GenericSerialOutputSettings{Output=this};

        public override string Name => "Generic serial output (Legacy)";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandSerial.png";

        public override void ResetSetupWarnings()
        {
            Settings.ActuatorOrderingSettings.ResetSetupWarnings();
        }

        /// <summary>
        /// The casts turn the settings' own enums into System.IO.Ports values by their numbers, so
        /// those enums must keep the same numbers as StopBits, Parity and the data bit count.
        /// </summary>
        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            serialPort.StopBits = (StopBits) Settings.SerialStopBits;
            serialPort.DataBits = (int) Settings.DataBits;
            serialPort.Parity = (Parity) Settings.SerialParity;
            serialPort.BaudRate = Settings.BaudRate;
            serialPort.DtrEnable = Settings.DtrEnable;
            serialPort.RtsEnable = Settings.RtsEnable;
        }

        public override bool CanResetSettings => false;

        protected override void AfterSerialOpen(ISerialPort serialPort)
        {
            SubscribeDiscardData(serialPort);

            // Blocks the calling thread; with the default AfterOpenDelay of 0 it continues at
            // once.
            System.Threading.Thread.Sleep(Settings.AfterOpenDelay);
        }

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            // The lambda maps an axis index to its value; the start command passes false as the
            // last argument, while update frames pass true.
            var startCmd = Settings.GenericProtocolDefinition.StartCommand.GetBytes(new ProtcolContext(i=>GetAxisValue(geometryResult, i, Settings, false), geometryResult));
            SerialPort.Write(startCmd);
            System.Threading.Thread.Sleep(Settings.GenericProtocolDefinition.StartCommand.CommandDelay);
        }

        private DateTime lastUpdate;

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, GenericSerialOutputSettings currentSettings)
        {
            try
            {
                var now = DateTime.UtcNow;
                // Throttle: lastUpdate starts at DateTime.MinValue, so the first frame is always
                // sent; with a delay of 10 ms, a call 4 ms after the last send returns without
                // writing.
                if ((now - lastUpdate).TotalMilliseconds < Settings.GenericProtocolDefinition.UpdateCommand.CommandDelay)
                    return;

                var data = Settings.GenericProtocolDefinition.UpdateCommand.GetBytes(new ProtcolContext(i =>
                    GetAxisValue(geometryResult, i, Settings, true),
                    geometryResult));
                SerialPort.Write(data);
                // Set only after a successful write, so a failed write does not delay the next
                // attempt.
                lastUpdate = now;
            }
            catch (Exception e)
            {
                ProcessCommunicationError(e);
                // The error is reported and then rethrown to the caller.
                throw;
            }
        }

        protected override void BeforeStoppingMotion()
        {
            // Waits before the stop command; its context has no axis values or geometry.
            System.Threading.Thread.Sleep(Settings.GenericProtocolDefinition.StopCommand.CommandDelay);
            var stopCmd = Settings.GenericProtocolDefinition.StopCommand.GetBytes(new ProtcolContext());
            SerialPort.Write(stopCmd);
        }
    }
}
