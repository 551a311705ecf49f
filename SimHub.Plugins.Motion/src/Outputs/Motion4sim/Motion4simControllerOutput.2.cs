/*
 * Drives a Motion4Sim controller over a serial port with one fixed-size binary frame of eight axis
 * positions per update. After the port opens it only subscribes to discard incoming data, and
 * before motion it can send one fixed frame. Each update converts every axis value to 24 bits and
 * packs it between a two-byte header and a line-feed/carriage-return trailer. Failures are
 * reported through ProcessCommunicationError and then rethrown.
 */
using System;
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Ui;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.Motion4sim.UI;

namespace SimHub.Plugins.Motion.Outputs.Motion4sim
{
    public class Motion4simControllerOutput : SerialOutputBase<Motion4simControllerOutputSettings>
    {
        private string lastContent;

        public Motion4simControllerOutput()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);
        }

        [JsonIgnore]
        public override string Name => "Motion4Sim Servo Motion Controller";

        [JsonIgnore]
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandMotion4sim.png";

        public override Control SettingsControl => new UI.Motion4simControllerOutputSettings() { Output = this };

        protected override void StartInternal()
        {
            base.StartInternal();
        }

        /// <summary>
        /// This count sets both the loop in UpdateInternal and the frame length, so changing it
        /// changes the wire format; the settings class passes the same 8 to its base.
        /// </summary>
        protected override int ProtocolAxis => 8;

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            if (Settings.CalibrateAndPutOnlineAtStart)
            {
                // Written in one call, and only when CalibrateAndPutOnlineAtStart is enabled;
                // otherwise nothing is sent before motion.
                SerialPort.Write(new byte[] { 0xF9, 0xF9, 0x80, 0x00, 0x00, 0x00, 0x0a, 0x0d });
            }
        }
        protected override void AfterSerialOpen(System.IO.Ports.ISerialPort serialPort)
        {
            SubscribeDiscardData(serialPort);
        }
        
        protected override void UpdateInternal(CompositeGeometryResult geometryResult, Motion4simControllerOutputSettings currentSettings)
        {
            try
            {
                // Length is 8 axes × 3 bytes + 2 header + 2 trailer = 28; axis bytes fill indexes
                // 2 to 25, leaving 26 and 27 for the trailer.
                var command = new byte[(ProtocolAxis * 3) + 4];
                command[0] = 0xFF;
                command[1] = 0xFF;
                var idx = 0;
                var axisValues = new System.Collections.Generic.List<double>();
                for (int i = 0; i < ProtocolAxis; i++)
                {
                    var axisValue = GetAxisValue(geometryResult, i, currentSettings, true, 0);
                    axisValues.Add(axisValue);
                    var v24 = BitDepthConversions.ConvertTo24Bits(axisValue);
                    // Big-endian per axis: axis i uses 2+3i (most significant), 3+3i and 4+3i, so
                    // axis 1 fills 5, 6 and 7.
                    command[2 + (idx * 3) + 2] = (byte)(v24 & 0xFF); // lsb
                    command[2 + (idx * 3) + 1] = (byte)((v24 >> 8) & 0xFF);
                    command[2 + (idx * 3) + 0] = (byte)((v24 >> 16) & 0xFF); // msb
                    idx++;
                }
                command[command.Length - 2] = 0x0a; // LF
                command[command.Length - 1] = 0x0d; // CR
                SerialPort.Write(command, 0, command.Length);
            }
            catch (Exception e)
            {
                ProcessCommunicationError(e);
                throw;
            }
        }
    }
}
