/*
 * Drives a four-motor actuator controller over a serial link at 1.5 Mbaud. Once the port opens, it
 * sends a fixed per-motor configuration sequence and then waits. Each update turns four axis
 * values into the position and speed fields of one reused packet per motor. On stop, it sends a
 * per-motor shutdown sequence if the port is still open. Every packet goes through
 * BundleAndSendPacket, which frames the payload in the shared 64-byte buffer with a header and a
 * checksum. The last-position and smoothed-delta arrays carry state between updates for the Smooth
 * velocity mode and are cleared at each startup.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Newtonsoft.Json;
using SimHub.Motion;
using TaltaZa.Extensions;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.DMover
{
    public class DMoverControllerOutput : SerialOutputBase<DMoverControllerOutputSettings>
    {
        /// <summary>
        /// Scratch frame shared by every BundleAndSendPacket call: three header bytes, the payload,
        /// then one checksum byte, so a payload longer than 60 bytes does not fit.
        /// </summary>
        private byte[] buffer = new byte[64];
        /// <summary>
        /// Per-motor axis value from the previous update, indexed by motor 0 to 3; it is read and
        /// overwritten only in Smooth velocity mode.
        /// </summary>
        private double[] lasstpositions = new double[10];
        /// <summary>
        /// Per-motor running average of axis change, which is the smoothing state used by
        /// UpdateInternal.
        /// </summary>
        private double[] deltas = new double[10];
        /// <summary>
        /// Sent once after the four motor packets when SyncMode is on; like the other payloads, its
        /// first byte equals its length, here 9.
        /// </summary>
        private byte[] syncPacket = new [] { (byte)0x9, (byte)0x30, (byte)0x01, (byte)0x3, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x80, (byte)0x00 };
        /// <summary>
        /// Template reused for every motor on every update: bytes 6, 7, 10-11 and 13-14 are
        /// overwritten in place each time and the rest stay fixed. Its first byte, 0x11, equals its
        /// 17-byte length.
        /// </summary>
        private byte[] sendPacket = new [] { (byte)0x11, (byte)0x30, (byte)0x01, (byte)0x03, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x08, (byte)0x03, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00 };

        /// <summary>
        /// Declares the setup review steps this output exposes: the connection step must be
        /// reviewed and the mapping step may be skipped.
        /// </summary>
        public DMoverControllerOutput()
        {
            ReviewManager.Register(Setup.Review.ReviewKey.Controller_Connection, Setup.Review.ReviewDefaultBehaviour.Required);
            ReviewManager.Register(Setup.Review.ReviewKey.Controller_Mapping, Setup.Review.ReviewDefaultBehaviour.Optional);
        }

        public override void LoadDefaultSettings()
        {
            base.LoadDefaultSettings();

            // Defaults to the four corner linear actuators in front-left, front-right, rear-left,
            // rear-right order, one for each of the four motors the update loop addresses.
            Settings.ActuatorOrderingSettings.SetActuators(
                ActuatorOrdering.ActuatorRole.LinearCornerFrontLeft,
                ActuatorOrdering.ActuatorRole.LinearCornerFrontRight,
                ActuatorOrdering.ActuatorRole.LinearCornerRearLeft,
                ActuatorOrdering.ActuatorRole.LinearCornerRearRight
            );

            // Marks the ordering as configured right away, since the roles were just set.
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }

        public override void ResetSetupWarnings()
        {
            base.ResetSetupWarnings();

            // Set again after the base reset so that ConfigurationDone ends up true whatever the
            // base reset did to it.
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }

        /// <summary>
        /// Left empty, so the role mapping set in LoadDefaultSettings stays as it is when the
        /// geometry changes.
        /// </summary>
        public override void TryLoadDefaultMapping(IEnumerable<ActuatorOrdering.ActuatorRole> roles, Geometry.ICompositeGeometry newGeometry)
        {
        }

        [JsonIgnore]
        public override string Name { get { return "D-MOVER (DM-H3)"; } }
        [JsonIgnore]
        public override string PreviewIcon { get { return "/SimHub.Plugins.Motion;component/Ressources/BrandDMover.png"; } }

        /// <summary>
        /// A new settings control is built on every read, and each one is pointed at this output.
        /// </summary>
        public override System.Windows.Controls.Control SettingsControl => new UI.DMoverControllerOutputSettings { Output = this };

        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            base.BeforeSerialOpen(serialPort);

            // 1,500,000 baud, 8 data bits, no parity and one stop bit, with DTR and RTS not
            // asserted.
            serialPort.BaudRate = 1500000;
            serialPort.DataBits = 8;
            serialPort.Parity = Parity.None;
            serialPort.StopBits = StopBits.One;
            serialPort.DtrEnable = false;
            serialPort.RtsEnable = false;
        }

        protected override void AfterSerialOpen(ISerialPort serialPort)
        {
            // The subscription is made before any startup packet is written, so it is already in
            // place for data that arrives during startup.
            SubscribeDiscardData(serialPort);
            // Blocks the caller for at least about 2.53 s: 16 packets each followed by a 2 ms
            // sleep, then a 2.5 s wait.
            StartupSequence(serialPort);
        }

        public override void StopInternal()
        {
            try
            {
                // The stop packets are written only when a port exists and is open; a null port
                // counts as closed.
                if (SerialPort?.IsOpen ?? false)
                {
                    StopSequence(SerialPort);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that base.StopInternal below still runs.
                MotionLogging.Current.Error(ex);
            }

            base.StopInternal();
        }

        /// <summary>
        /// Frames a payload as 0x66, 0xCC, 0x00, the payload bytes, then the low byte of the
        /// payload's byte sum, and writes payload length + 4 bytes. Example: a 17-byte payload
        /// whose bytes sum to 0x1A3 goes out as 21 bytes ending in 0xA3. The header is not part of
        /// the sum, and each call overwrites the shared buffer.
        /// </summary>
        public void BundleAndSendPacket(ISerialPort serialPort, params byte[] payload)
        {
            buffer[0] = 0x66;
            buffer[1] = 0xCC;
            buffer[2] = 0;

            unchecked
            {
                ulong checkSum = 0;
                for (var i = 0; i < payload.Length; i++)
                {
                    var @char = payload[i];
                    buffer[3 + i] = @char;
                    checkSum += @char;
                }
                // Keeping only the low 8 bits gives the sum modulo 256.
                buffer[payload.Length + 3] = (byte)(checkSum & 255);
            }

            serialPort.Write(buffer, 0, payload.Length + 3 + 1);
        }

        protected override int ProtocolAxis
        {
            get
            {
                return 4;
            }
        }

        private void StartupSequence(ISerialPort serialPort)
        {
            // Clearing the smoothing state means every new connection starts from zero, so the
            // first Smooth update treats its whole axis value as movement.
            lasstpositions = new double[10];
            deltas = new double[10];

            serialPort.LogExternalEvent("Protocol", "Set Locking Current (2A)");
            // Each setting is sent to motors 1 to 4 (motorID + 1 in byte 7), with a 2 ms pause
            // after every packet.
            for (byte motorID = 0; motorID < 4; motorID++)
            {
                BundleAndSendPacket(serialPort, 0x11, 0x30, 0x01, 0x03, 0x00, 0x00, 0x06, (byte)(motorID + 1), 0x08, 0x2B, 0x78, 0x40, 0x00, 200, 0x00, 0x00, 0x00);

                serialPort.LogSeparator();
                Thread.Sleep(2);
            }

            serialPort.LogExternalEvent("Protocol", "Set Initial Speed and Position (RPDO1)");
            for (byte motorID = 0; motorID < 4; motorID++)
            {
                BundleAndSendPacket(serialPort, 0x11, 0x30, 0x01, 0x03, 0x00, 0x00, 0x02, (byte)(motorID + 1), 0x08, 0x03, 0x00, 0x01, 0x00, 0xA4, 0x01, 0x00, 0x00);
                
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }
            
            serialPort.LogExternalEvent("Protocol", "Set Acceleration(ACC = 16000)");
            for (byte motorID = 0; motorID < 4; motorID++)
            {
                BundleAndSendPacket(serialPort, 0x11,0x30,0x01,0x03,0x00,0x00,0x06,(byte)(motorID + 1),0x08,0x2B,0x06,0x20,0x00,0x80,0x3E,0x00,0x00);
                
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }
            
            serialPort.LogExternalEvent("Protocol", "Set Deceleration (DEC = 8000)");
            for (byte motorID = 0; motorID < 4; motorID++)
            {
                BundleAndSendPacket(serialPort, 0x11,0x30,0x01,0x03,0x00,0x00,0x06,(byte)(motorID + 1),0x08,0x2B,0x07,0x20,0x00,0x40,0x1F,0x00,0x00);
                
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }

            serialPort.LogExternalEvent("Protocol", "Wait for initialization");
            // AfterSerialOpen does not return until this pause has ended.
            Thread.Sleep(2500);
        }

        /// <summary>
        /// Runs four per-motor blocks in a fixed order; the last block uses an 11-byte payload
        /// whose final byte, not byte 7, carries the motor number.
        /// </summary>
        protected void StopSequence(ISerialPort serialPort)
        {
            // Stop Command (Emergency Stop)
            serialPort.LogExternalEvent("Protocol", "Stop Command");
            for (byte motorID = 0; motorID < 4; motorID++)
            {
                BundleAndSendPacket(serialPort, 0x11, 0x30, 0x01, 0x03, 0x00, 0x00, 0x06, (byte)(motorID + 1), 0x08, 0x2B, 0x40, 0x40, 0x00, 0x01, 0x00, 0x00, 0x00);
                
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }

            serialPort.LogExternalEvent("Protocol", "SQ2 Reset");
            for (byte motorID = 0; motorID < 4; motorID++)
            {
                BundleAndSendPacket(serialPort, 0x11, 0x30, 0x01, 0x03, 0x00, 0x00, 0x06, (byte)(motorID + 1), 0x08, 0x2B, 0xAA, 0x40, 0x00, 0x03, 0x00, 0x00, 0x00);

                serialPort.LogSeparator();
                Thread.Sleep(2);
            }

            serialPort.LogExternalEvent("Protocol", "Set Locking Current (0A)");
            for (byte motorID = 0; motorID < 4; motorID++)
            {
                BundleAndSendPacket(serialPort, 0x11,0x30,0x01,0x03,0x00,0x00,0x06,(byte)(motorID + 1),0x08,0x2B,0x78,0x40,0x00,0x00,0x00,0x00,0x00);
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }

            // CANOpen NMT "Reset Communication", releases the motors after a run.
            serialPort.LogExternalEvent("Protocol", "NMT Reset Communication:");
            for (byte motorID = 0; motorID < 4; motorID++)
            {
                // The first payload byte, 0x0B, matches the 11-byte length, as 0x11 does for the
                // 17-byte packets.
                BundleAndSendPacket(serialPort, 0x0B, 0x30, 0x01, 0x03, 0x00, 0x00, 0x00, 0x00, 0x02, 0x82, (byte)(motorID + 1));
                serialPort.LogSeparator();
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Sends one packet per motor with no pause between them, then the sync packet in SyncMode;
        /// any failure is reported through ProcessCommunicationError and rethrown.
        /// </summary>
        protected override void UpdateInternal(
            Geometry.CompositeGeometryResult geometryResult,
            DMoverControllerOutputSettings currentSettings)
        {
            try
            {
                for (byte motorID = 0; motorID < 4; motorID++)
                {
                    // Byte 6 is 3 in sync mode and 2 otherwise; the startup sequence sends 2 in
                    // this position for its initial speed and position packet.
                    sendPacket[6] = (byte)(currentSettings.SyncMode ? 0x3 : 0x2);
                    sendPacket[7] = (byte)(motorID + 1);

                    // Position in the range of 0 - 2
                    var axis = GetAxisValue(geometryResult, motorID, currentSettings, true, 0) / 2 * 100;
                    // axis is the raw value times 50, and position is 420 + 400 × axis clamped to
                    // 20..820. A raw 0.01 gives axis 0.5 and position 620, a raw 0 gives 420, and
                    // any raw value beyond ±0.02 hits a limit. The clamp also keeps the ushort
                    // cast in range.
                    var position = (ushort)MathExtensions.Clamp(420d + axis * 400d, 20d, 820d);
                    // Little-endian: 620 (0x026C) goes out as 0x6C, then 0x02.
                    sendPacket[10] = (byte)(position & 255);
                    sendPacket[11] = (byte)((position >> 8) & 255);

                    // Find the delta position speed
                    ushort delta = 1250;
                    // Outside Smooth mode, the speed field keeps the fixed value 1250.
                    if(currentSettings.DMoverVelocityMode == DMoverVelocityMode.Smooth) 
                    {
                        const int smoothingFactor = 10;
                        var lastPosition = lasstpositions[motorID];
                        // Stores the scaled axis value, not the clamped position, so deltas are in
                        // axis units.
                        lasstpositions[motorID] = axis;
                        var positionDelta = axis - lastPosition;
                        var previousDelta = deltas[motorID];
                        // Exponential moving average that moves one tenth of the way toward the
                        // new change. Example: previous 0 and axis going from 0 to 0.5 give
                        // positionDelta 0.5, smoothed 0.05 and delta 75.
                        var smoothedDelta = (previousDelta * (smoothingFactor - 1) + positionDelta) / smoothingFactor;
                        deltas[motorID] = smoothedDelta;
                        Logging.AddDebugChartPoint($"DMOVERA{motorID}", Math.Abs(smoothedDelta * 1500));
                        // The sign is dropped, so the speed field holds only the magnitude.
                        delta = (ushort)Math.Abs(smoothedDelta * 1500);
                    }

                    // Little-endian like the position: 1250 (0x04E2) is sent as 0xE2, 0x04.
                    sendPacket[13] = (byte)(delta & 255);
                    sendPacket[14] = (byte)((delta >> 8) & 255);

                    BundleAndSendPacket(SerialPort, sendPacket);
                    SerialPort.LogSeparator();
                }

                if (currentSettings.SyncMode)
                {
                    // Sent after all four motor packets, so it follows this update's per-motor
                    // commands.
                    BundleAndSendPacket(SerialPort, syncPacket);
                    SerialPort.LogSeparator();
                }
            }
            catch (Exception ex)
            {
                ProcessCommunicationError(ex);
                // The rethrow keeps the failure visible to the caller after it has been reported.
                throw;
            }
        }
    }
}
