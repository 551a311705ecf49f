/*
 * Drives four linear actuators over a serial link at 1.5 Mbaud by wrapping fixed command payloads
 * in a small frame with a one-byte additive checksum. Opening the port runs a startup sequence
 * that sends four configuration commands to actuator ids 1 to 4 and then waits 2.5 s. On each
 * update, UpdateInternal turns each actuator's axis value into a clamped position and a speed and
 * sends one packet per actuator, followed by a sync packet when SyncMode is on. Stopping sends a
 * four-step shutdown sequence to the same ids. All packets go through BundleAndSendPacket, which
 * reuses one shared buffer, so sends must not overlap.
 */
using System;
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using System.IO.Ports;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using Simhub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.DMover.UI;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.DMover
{
    public class DMoverControllerOutput : SerialOutputBase<DMoverControllerOutputSettings>
    {
        /// <summary>
        /// Connection review is registered as required and mapping review only as optional,
        /// matching LoadDefaultSettings, which already marks the ordering as configured.
        /// </summary>
        public DMoverControllerOutput()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection,ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping,ReviewDefaultBehaviour.Optional);
        }
        
        /// <summary>
        /// The base defaults are loaded first so that the fixed four-corner ordering and the
        /// ConfigurationDone flag set afterwards are not overwritten by them.
        /// </summary>
        public override void LoadDefaultSettings() 
        {
            base.LoadDefaultSettings();
            Settings.ActuatorOrderingSettings.SetActuators(new ActuatorRole[] {
                ActuatorRole.LinearCornerFrontLeft,
                ActuatorRole.LinearCornerFrontRight,
                ActuatorRole.LinearCornerRearLeft,
                ActuatorRole.LinearCornerRearRight
            });
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }

        /// <summary>
        /// The base reset runs first, and ConfigurationDone is then set back to true so the fixed
        /// ordering stays marked as configured after warnings are reset.
        /// </summary>
        public override void ResetSetupWarnings() 
        {
            base.ResetSetupWarnings();
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }

        /// <summary>
        /// Left empty, so a geometry change does not replace the fixed corner mapping set in
        /// LoadDefaultSettings.
        /// </summary>
        public override void TryLoadDefaultMapping(IEnumerable<ActuatorRole> roles, ICompositeGeometry newGeometry) 
        {
        }

        /// <summary>
        /// Shared frame buffer holding 3 header bytes, the payload and 1 checksum byte, so a
        /// payload can be at most 60 bytes; it is rewritten on every send.
        /// </summary>
        private byte[] buffer = new byte[64];

        [JsonIgnore]
        public override string Name => "D-MOVER (DM-H3)";

        [JsonIgnore] 
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandDMover.png";

        public override Control SettingsControl => new UI.DMoverControllerOutputSettings { Output = this };

        /// <summary>
        /// These assignments come after the base call, so they replace any values the base set for
        /// the same port properties.
        /// </summary>
        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            base.BeforeSerialOpen(serialPort);
            serialPort.BaudRate = 1_500_000;
            serialPort.DataBits = 8;
            serialPort.Parity = Parity.None;
            serialPort.StopBits = StopBits.One;
            serialPort.DtrEnable = false;
            serialPort.RtsEnable = false;
        }

        /// <summary>
        /// SubscribeDiscardData is attached before the first command is written; the startup
        /// sequence then blocks this call for about 2.5 s plus 16 packet gaps of 2 ms.
        /// </summary>
        protected override void AfterSerialOpen(ISerialPort serialPort)
        {
            SubscribeDiscardData(serialPort);
            StartupSequence(serialPort);
        }

        /// <summary>
        /// The shutdown sequence is only attempted on an open port, and any exception from it is
        /// logged and swallowed so base.StopInternal always runs afterwards.
        /// </summary>
        public override void StopInternal()
        {
            try
            {
                if (SerialPort?.IsOpen == true)
                {
                    StopSequence(SerialPort);
                }
            }
            catch (Exception e)
            {
                MotionLogging.Current.Error(e);
            }

            base.StopInternal();
        }

        /// <summary>
        /// The frame is 0x66 0xCC 0x00, then the payload, then the low byte of the sum of the
        /// payload bytes only; the header is not summed. For example, a payload of 0x11 0xF0 sums
        /// to 0x101 and gives checksum 0x01. The write length is the payload length plus 4.
        /// </summary>
        public void BundleAndSendPacket(ISerialPort serialPort, params byte[] payload)
        {
            buffer[0] = 0x66;
            buffer[1] = 0xCC;
            buffer[2] = 0x00;

            // A 64-bit sum cannot overflow for a payload that fits the buffer, and only its low
            // byte is kept.
            UInt64 checksum = 0x00;
            for (int i = 0; i < payload.Length; i++)
            {
                var b = payload[i];
                buffer[3 + i] = b;
                checksum = checksum + b;
            }
            buffer[payload.Length+3] = (byte)(checksum & 0xFF);
            serialPort.Write(buffer, 0, payload.Length + 3 + 1);
        }

        /// <summary>
        /// Four protocol axes, one for each actuator id 1 to 4 addressed in UpdateInternal.
        /// </summary>
        protected override int ProtocolAxis => 4;

        /// <summary>
        /// Each command is sent to ids 1 to 4, with 2 ms between packets, before the next command
        /// starts. The final sleep holds the caller while the actuators initialize.
        /// </summary>
        private void StartupSequence(ISerialPort serialPort)
        {
            // Fresh zeroed arrays make the TrueVelocity moving average start from zero position
            // and zero change after every reconnect.
            lasstpositions = new double[10];
            deltas = new double[10];

            byte[] CMD_Enable_locking_current = { 0x11, 0x30, 0x01, 0x03, 0x00, 0x00, 0x06, 0x01, 0x08, 0x2b, 0x78, 0x40, 0x00 , 0xC8, 0x00, 0x00, 0x00 };
            serialPort.LogExternalEvent("Protocol","Set Locking Current (2A)");
            for (byte id = 0; id < 4; id++)
            {
                // Byte 7 carries the actuator id; the same array is reused across the loop, so
                // each pass changes only this byte.
                CMD_Enable_locking_current[7] = (byte)(id + 1);
                BundleAndSendPacket(serialPort, CMD_Enable_locking_current );
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }

            serialPort.LogExternalEvent("Protocol","Set Initial Speed and Position (RPDO1)");
            byte[] CMD_Set_Speed_Position = { 0x11, 0x30, 0x01, 0x03, 0x00, 0x00, 0x02, 0x01, 0x08, 0x03, 0x00, 0x01, 0x00, 0xa4, 0x01, 0x00, 0x00 }; // rpdo1
            for (byte id = 0; id < 4; id++)
            {
                CMD_Set_Speed_Position[7] = (byte)(id + 1);
                BundleAndSendPacket(serialPort, CMD_Set_Speed_Position);
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }

            serialPort.LogExternalEvent("Protocol","Set Acceleration(ACC = 16000)");
            //PP mode acceleration
            byte[] CMD_SET_PP_Acc = { 0x11, 0x30, 0x01, 0x03, 0x00, 0x00, 0x06, 0x01, 0x08, 0x2b, 0x06, 0x20, 0x00, 0x80, 0x3e, 0x00, 0x00 }; // pp_acc = 16000
            for (byte id = 0; id < 4; id++)
            {
                CMD_SET_PP_Acc[7] = (byte)(id + 1);
                BundleAndSendPacket(serialPort, CMD_SET_PP_Acc);
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }
            serialPort.LogExternalEvent("Protocol","Set Deceleration (DEC = 8000)");
            //PP mode deceleration
            byte[] CMD_SET_PP_DEC = { 0x11, 0x30, 0x01, 0x03, 0x00, 0x00, 0x06, 0x01, 0x08, 0x2b, 0x07, 0x20, 0x00, 0x40, 0x1f, 0x00, 0x00 }; // pp_dec = 8000
            for (byte id = 0; id < 4; id++)
            {
                CMD_SET_PP_DEC[7] = (byte)(id + 1);
                BundleAndSendPacket(serialPort, CMD_SET_PP_DEC);
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }
            serialPort.LogExternalEvent("Protocol","Wait for initialization");
            Thread.Sleep(2500);
        }
        
        /// <summary>
        /// Sends four commands in turn to ids 1 to 4 with 2 ms gaps, the same pattern as
        /// StartupSequence, ending with the reset-communication packet. StopInternal calls it only
        /// while the port is open.
        /// </summary>
        protected void StopSequence(ISerialPort serialPort)
        {
            serialPort.LogExternalEvent("Protocol","Stop Command");
            byte[] CMD_stop = { 0x11, 0x30, 0x01, 0x03, 0x00, 0x00, 0x06, 0x01, 0x08, 0x2b, 0x40, 0x40, 0x00, 0x01, 0x00, 0x00, 0x00 };
            for (byte id = 0; id < 4; id++)
            {
                CMD_stop[7] = (byte)(id + 1);
                BundleAndSendPacket(serialPort, CMD_stop);
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }
            serialPort.LogExternalEvent("Protocol","SQ2 Reset");
            byte[] CMD_XQ1 = { 0x11, 0x30, 0x01, 0x03, 0x00, 0x00, 0x06, 0x01, 0x08, 0x2b, 0xaa, 0x40, 0x00, 0x03, 0x00, 0x00, 0x00 }; //  SQ2清除错误复位!
            for (byte id = 0; id < 4; id++)
            {
                CMD_XQ1[7] = (byte)(id + 1);
                BundleAndSendPacket(serialPort, CMD_XQ1);
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }
            serialPort.LogExternalEvent("Protocol","Set Locking Current (0A)");
            byte[] CMD_Disable_locking_current = { 0x11, 0x30, 0x01, 0x03, 0x00, 0x00, 0x06, 0x01, 0x08, 0x2b, 0x78, 0x40, 0x00, 0x00, 0x00, 0x00, 0x00 }; // Locking Current (0)
            for (byte id = 0; id < 4; id++)
            {
                CMD_Disable_locking_current[7] = (byte)(id + 1);
                BundleAndSendPacket(serialPort, CMD_Disable_locking_current );
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }
            serialPort.LogExternalEvent("Protocol","NMT Reset Communication:");
            // set NMT to Reset Communication
            byte[] NMT_RESET_COMM = { 0x0b, 0x30, 0x01, 0x03, 0x00, 0x00, 0x00, 0x00, 0x02, 0x82, 0x01 };
            for (byte id = 0; id < 4; id++)
            {
                // In this shorter packet the id goes into byte 10, its last byte, instead of byte
                // 7.
                NMT_RESET_COMM[10] = (byte)(id + 1);
                BundleAndSendPacket(serialPort, NMT_RESET_COMM);
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Sent once after the four position packets, and only when SyncMode is on.
        /// </summary>
        byte[] syncPacket = new byte[] { 0x09, 0x30, 0x1, 0x3, 0x0, 0x0, 0x0, 0x80,0x0 };        
        /// <summary>
        /// Per-actuator template reused on every update. UpdateInternal overwrites byte 6 (3 with
        /// SyncMode, 2 without), byte 7 (id), bytes 10-11 (position, low byte first) and bytes
        /// 13-14 (speed, low byte first); the other bytes keep these values.
        /// </summary>
        byte[] sendPacket = new byte[] { 0x11, 0x30, 0x1, 0x3, 0x0, 0x0, 0x0, 0x0, 0x8, 0x3, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };

        /// <summary>
        /// Last scaled position and smoothed position change per actuator for TrueVelocity mode;
        /// only indices 0 to 3 are used.
        /// </summary>
        private double[] lasstpositions = new double[10];
        private double[] deltas = new double[10];
        /// <summary>
        /// For each of the four actuators, scales the axis value into a position and a speed,
        /// writes both into sendPacket and sends it. Any exception is reported through
        /// ProcessCommunicationError and rethrown, so the caller still sees the failure.
        /// </summary>
        protected override void UpdateInternal(CompositeGeometryResult geometryResult,
            DMoverControllerOutputSettings currentSettings)
        {
            try
            {
                for (byte id = 0; id < 4; id++)
                {
                    sendPacket[6] = currentSettings.SyncMode ? (byte)3 : (byte)2 ;
                    sendPacket[7] = (byte)(id + 1);
                    // The axis value is halved and then multiplied by 100, which is ×50 overall;
                    // for example, an axis value of 0.01 gives position 0.5.
                    double position = (GetAxisValue(geometryResult, id, currentSettings, true)/2.0)*100;
                    // Maps the position to 420 + 400 × position and clamps it to 20..820, so
                    // position 0.5 gives 620 and any position at or beyond ±1 is held at 820 or
                    // 20; the cast drops any fraction.
                    ushort pos = (ushort)MathExtensions.Clamp(420+position*400.0,20, 820);
                    sendPacket[10] = (byte)(pos & 0xFF);
                    sendPacket[11] = (byte)((pos >> 8) & 0xFF);

                    // Fixed speed used unless TrueVelocity mode is selected.
                    ushort vel = 1250;
                    if (currentSettings.DMoverVelocityMode == DMoverVelocityMode.TrueVelocity)//true veloctity
                    {
                        // Smooths the position change with a moving average weighted 9 to 1 toward
                        // the previous average, then sends its absolute value times 1500 as the
                        // speed. Starting from zero history, a change of 0.1 gives an average of
                        // 0.01 and a speed of 15. The stored position is the scaled value from
                        // before clamping.
                        double numberOfFrame = 10;
                        var lastPosition = lasstpositions[id];
                        lasstpositions[id] = position;
                        var delta = position - lastPosition;
                        var ewDelta = (deltas[id]*(numberOfFrame-1)+delta)/numberOfFrame;
                        deltas[id] = ewDelta;
                        Logging.AddDebugChartPoint($"DMOVERA{id}",Math.Abs(ewDelta*1500));
                        vel = (ushort)Math.Abs(ewDelta*1500);
                    }
                    sendPacket[13] = (byte)(vel & 0xFF);
                    sendPacket[14] = (byte)((vel >> 8) & 0xFF);

                    BundleAndSendPacket(SerialPort, sendPacket);
                    SerialPort.LogSeparator();
                }

                // Sent only after all four position packets, so it follows the commands for every
                // actuator in the same update.
                if (currentSettings.SyncMode)
                {
                    BundleAndSendPacket(SerialPort, syncPacket);
                    SerialPort.LogSeparator();
                }
            }
            catch (Exception e)
            {
                ProcessCommunicationError(e);
                throw;
            }
        }

    }
}
