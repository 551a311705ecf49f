/*
 * Drives an eight-axis serial motion controller with a fixed binary frame. The constructor
 * registers the connection and mapping review items as required. BeforeStartingMotion may send a
 * one-off eight-byte command when the setting asks for it. After that, each UpdateInternal call
 * reads every axis through GetAxisValue, converts it to 24 bits and writes one 28-byte frame.
 * Communication errors go to ProcessCommunicationError and are rethrown, so the caller still sees
 * the failure.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.Motion4sim.UI;
using SimHub.Plugins.Motion.Setup.Review;
using TaltaZa.Extensions;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.Motion4sim
{
    public class Motion4simControllerOutput : SerialOutputBase<Motion4simControllerOutputSettings>
    {
        public Motion4simControllerOutput()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);
        }
        
        [JsonIgnore]
        public override string Name => "Motion4Sim Servo Motion Controller";

        [JsonIgnore]
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandMotion4sim.png";

        /// <summary>
        /// Each read creates a new settings view wired to this output, so no view instance is
        /// shared between reads.
        /// </summary>
        public override Control SettingsControl => new UI.Motion4simControllerOutputSettings { Output = this };

        private string lastContent;

        protected override void StartInternal()
        {
            base.StartInternal();
        }

        /// <summary>
        /// Sets both the loop count and the frame size in UpdateInternal: 8 axes times 3 bytes plus
        /// 4 framing bytes gives 28 bytes.
        /// </summary>
        protected override int ProtocolAxis
        {
            get { return 8; }
        }

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            // When the option is off, nothing is written here and motion starts without this
            // command.
            if (Settings.CalibrateAndPutOnlineAtStart)
            {
                // Start the calibration and put controller online
                SerialPort.Write(new byte[] { 0xF9, 0xF9, 0x80, 0x00, 0x00, 0x00, 0x0A, 0x0D });
            }
        }

        protected override void AfterSerialOpen(ISerialPort serialPort)
        {
            SubscribeDiscardData(serialPort);
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, Motion4simControllerOutputSettings currentSettings)
        {
            try
            {
                // Bytes 0-1 are 0xFF, and axis n takes bytes 3n+2 to 3n+4, most significant first.
                // The last two bytes are the same 0x0A, 0x0D pair that ends the start command.
                var pos = new byte[ProtocolAxis * 3 + 4];
                pos[0] = 0xFF;
                pos[1] = 0xFF;
                var axisIndex = 0;
                var lst = new List<double>();

                for (int i = 0; i < ProtocolAxis; i++)
                {
                    var value = GetAxisValue(geometryResult, i, currentSettings);
                    lst.Add(value);
                    // The masks below keep only the low 24 bits; for 0x123456 the axis bytes are
                    // 0x12, 0x34, 0x56.
                    var uint24 = BitDepthConversions.ConvertTo24Bits(value);
                    pos[2 + axisIndex * 3 + 2] = (byte)(uint24 & 0xFF); // lower byte
                    pos[1 + axisIndex * 3 + 2] = (byte)((uint24 >> 8) & 0xFF); // middle byte
                    pos[axisIndex * 3 + 2] = (byte)((uint24 >> 16) & 0xFF); // upper byte
                    axisIndex++;
                }

                pos[pos.Length - 2] = 0x0A;
                pos[pos.Length - 1] = 0x0D;

                SerialPort.Write(pos, 0, pos.Length);
            }
            catch (Exception ex)
            {
                ProcessCommunicationError(ex);
                throw;
            }
        }
    }
}
