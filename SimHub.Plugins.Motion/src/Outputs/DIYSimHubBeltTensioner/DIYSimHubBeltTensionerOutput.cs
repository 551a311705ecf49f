/*
 * Drives a two-axis belt tensioner controller over a serial link at 250000 baud, using small
 * binary frames that start with 0xff 0xff and a command byte and end with 0x0a 0x0d. StartInternal
 * runs after the base class opens the port. It reads the controller's version and motor count as
 * text lines, then pushes the stepper speed and acceleration from the settings. UpdateInternal
 * then sends one frame of two 16-bit positions per update. KeepAliveInternal and every write drain
 * any pending input. With rotation compensation on, each axis value is first reshaped by
 * CorrectDisplacement.
 */
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.DIYSimHubBeltTensioner.UI;
using SimHub.Plugins.Motion.Setup.Review;
using System;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.DIYSimHubBeltTensioner
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DIYSimHubBeltTensionerOutput : SerialOutputBase<DIYSimHubBeltTensionerOutputSettings>
    {
        /// <summary>
        /// Both review keys are registered as required, so the connection and controller options
        /// take part in the setup review for this output.
        /// </summary>
        public DIYSimHubBeltTensionerOutput() 
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Options, ReviewDefaultBehaviour.Required);
        }

        [JsonIgnore]
        public override string Name => "SimHub DIY Belt Tensioner";

        [JsonIgnore]
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandSimHub.png";

        /// <summary>
        /// A new settings control is built on every read, each bound to this output instance.
        /// </summary>
        public override Control SettingsControl => new DIYSimHubBeltTensionerSettings() { Output = this };

        /// <summary>
        /// The frame sizes in UpdateInternal, SendActuatorSpeed and SendActuatorAcceleration are
        /// all derived from this count of two axes.
        /// </summary>
        protected override int ProtocolAxis => 2;

        /// <summary>
        /// Runs only if the base start left the port open. Any exception in the handshake,
        /// including a read timeout or a reply that does not parse, marks the connection as failed
        /// and closes the port.
        /// </summary>
        protected override void StartInternal()
        {
            base.StartInternal();
            if (SerialPort?.IsOpen == true)
            {
                try
                {
                    // Every ReadLine below waits at most 3 seconds. The first line the controller
                    // sends is read and discarded before any command is issued, so if no line
                    // arrives the start fails.
                    SerialPort.ReadTimeout = 3_000;
                    SerialPort.NewLine = "\r\n";
                    SerialPort.ReadLine();

                    // The order here is version query, motor count query, speed, then
                    // acceleration; each query clears pending input before it writes its command.
                    CurrentVersion = GetVersion();
                    InstalledMotors = GetMotorCount();

                    MotionLogging.Current.Info($"{CompleteName} : DIY Belt tensionner connected : firmware v{CurrentVersion}, {InstalledMotors}motors");
                    SendActuatorSpeed(Settings.StepperFrequency);
                    SendActuatorAcceleration(Settings.StepperAcceleration);

                }
                catch (Exception ex)
                {
                    LastErrorMessage = $"Could not connect to controller : {ex.Message}";
                    MotionLogging.Current.Error($"{CompleteName} :{LastErrorMessage}");
                    ConnectionState = OutputConnectionState.Failure;
                    CloseSerialPort();
                }
            }
        }

        /// <summary>
        /// Discards unread controller replies between updates so they do not accumulate in the
        /// receive buffer.
        /// </summary>
        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            base.KeepAliveInternal(geometryResult);
            SerialPort.ReadExisting();
        }

        protected override int BaudRate => 250_000;

        public string CurrentVersion { get; private set; }
        
        public int InstalledMotors { get; private set; }

        /// <summary>
        /// Converts a linear travel fraction into a fraction of the arm's angle range through the
        /// cosine of the angle. The input is clamped to 0..1, which keeps the Acos argument between
        /// cosMax and cosMin. Example with 40 and 140 degrees: 0.25 gives cos 0.766 - 0.25*1.532 =
        /// 0.383, so theta is about 67.5 degrees and the result is (67.5-40)/100 = 0.275. The
        /// values 0, 0.5 and 1 map to themselves.
        /// </summary>
        public static double LinearPercentToRotationPercent(double linearPercent, double minAngleDeg = 40, double maxAngleDeg = 140)
        {
            // Clamp input
            linearPercent = Math.Max(0, Math.Min(1, linearPercent));

            // Convert degrees to radians
            double minRad = minAngleDeg * Math.PI / 180.0;
            double maxRad = maxAngleDeg * Math.PI / 180.0;

            double cosMin = Math.Cos(minRad);
            double cosMax = Math.Cos(maxRad);

            double denom = (cosMin - cosMax);

            // Calculate the rotation angle for the desired linear position
            double theta = Math.Acos(cosMin - linearPercent * denom); // in radians

            double theta0 = minRad;
            double theta1 = maxRad;

            // Map to [0,1]
            double rotationPercent = (theta - theta0) / (theta1 - theta0);
            return rotationPercent;
        }

        /// <summary>
        /// Builds a 9-byte frame: 0xff 0xff 0x01, then each axis as a big-endian 16-bit value at
        /// bytes 3-4 and 5-6, then 0x0a 0x0d. Any failure is handed to ProcessCommunicationError
        /// and then rethrown to the caller.
        /// </summary>
        protected override void UpdateInternal(CompositeGeometryResult geometryResult, DIYSimHubBeltTensionerOutputSettings currentSettings)
        {
            try
            {
                var buffer = new byte[ProtocolAxis * 2 + 4 + 1];
                buffer[0] = 0xff;
                buffer[1] = 0xff;
                buffer[2] = 0x01;
                int index = 0;
                for (int i = 0; i < ProtocolAxis; i++)
                {
                    double rawValue = GetAxisValue(geometryResult, i, currentSettings, true);

                    if (Settings.UseRotationCompensation)
                    {
                        rawValue = CorrectDisplacement(rawValue);
                    }

                    // The high byte goes at index*2+3 and the low byte right after it.
                    var value = BitDepthConversions.ConvertTo16Bits(rawValue);
                    buffer[1 + (index * 2) + 3] = (byte)(value & 0xff);
                    buffer[index * 2 + 3] = (byte)((value >> 8) & 0xff);
                    index++;
                }
                // These last two bytes sit after the payload at bytes 7 and 8; in this byte order
                // they are the inverse of the read NewLine set at start.
                buffer[buffer.Length - 1 - 1] = 0x0a;
                buffer[buffer.Length - 1] = 0x0d;
                SerialPort.Write(buffer, 0, buffer.Length);
                SerialPort.ReadExisting();
            }
            catch (Exception ex)
            {
                ProcessCommunicationError(ex);
                throw;
            }
        }

        /// <summary>
        /// Treats the displacement as -1..1 around zero and maps it to 0..1 before the conversion.
        /// The result is rounded to 6 decimals and mapped back. Example: -0.5 becomes 0.25, then
        /// 0.275, then (0.275-0.5)*2 = -0.45. Zero stays zero, and inputs beyond ±1 clamp to ±1.
        /// </summary>
        public static double CorrectDisplacement(double displacement)
        {
            // Due to the green arm mechanical system, the vertical movement is not linear
            return (Math.Round(LinearPercentToRotationPercent(displacement / 2 + 0.5), 6) - 0.5)*2;
        }


        private string GetVersion()
        {
            return ReadString(14);
        }

        private int GetMotorCount()
        {
            return ReadInt(10);
        }


        /// <summary>
        /// Parses the text after the last ':' in the reply line. A reply with no colon is parsed
        /// whole, and non-numeric text throws.
        /// </summary>
        private int ReadInt(byte command)
        {
            return int.Parse(ReadString(command).Split(':').Last());
        }

        /// <summary>
        /// Clears stale input first so that ReadLine returns the reply to this command. Then it
        /// sends the 5-byte frame 0xff 0xff command 0x0a 0x0d and blocks until a line arrives or
        /// the read timeout expires.
        /// </summary>
        private string ReadString(byte command)
        {
            SerialPort.ReadExisting();
            var buffer = new byte[5];
            buffer[0] = 0xff;
            buffer[1] = 0xff;
            buffer[2] = command;
            buffer[buffer.Length - 1 - 1] = 0x0a;
            buffer[buffer.Length - 1] = 0x0d;
            SerialPort.Write(buffer, 0, buffer.Length);
            return SerialPort.ReadLine();
        }

        /// <summary>
        /// Sends command 0x02 with the same value for both axes in the 9-byte layout of
        /// UpdateInternal. Only the low 16 bits of the value are transmitted, so the speed must
        /// stay within 0..65535.
        /// </summary>
        private void SendActuatorSpeed(int runningServoSpeed)
        {
            var buffer = new byte[ProtocolAxis * 2 + 4 + 1];
            buffer[0] = 0xff;
            buffer[1] = 0xff;
            buffer[2] = 0x02;
            int index = 0;
            for (int i = 0; i < ProtocolAxis; i++)
            {
                var value = (UInt32)runningServoSpeed;
                buffer[1 + (index * 2) + 3] = (byte)(value & 0xff);
                buffer[index * 2 + 3] = (byte)((value >> 8) & 0xff);
                index++;
            }
            buffer[buffer.Length - 1 - 1] = 0x0a;
            buffer[buffer.Length - 1] = 0x0d;
            SerialPort.Write(buffer, 0, buffer.Length);
            SerialPort.ReadExisting();
        }

        /// <summary>
        /// Sends command 0x03 in a 13-byte frame: each axis carries the full value as 4 big-endian
        /// bytes at bytes 3-6 and 7-10, and the terminator is at bytes 11-12.
        /// </summary>
        private void SendActuatorAcceleration(int runningServoSpeed)
        {
            var buffer = new byte[ProtocolAxis * 4 + 4 + 1];
            buffer[0] = 0xff;
            buffer[1] = 0xff;
            buffer[2] = 0x03;
            int index = 0;
            for (int i = 0; i < ProtocolAxis; i++)
            {
                var value = (UInt32)runningServoSpeed;
                buffer[index * 4 + 3] = (byte)((value >> 24) & 0xff);
                buffer[1 + (index * 4) + 3] = (byte)((value >> 16) & 0xff);
                buffer[2 + (index * 4) + 3] = (byte)((value >> 8) & 0xff);
                buffer[3 + (index * 4) + 3] = (byte)((value) & 0xff);
                index++;
            }
            buffer[buffer.Length - 1 - 1] = 0x0a;
            buffer[buffer.Length - 1] = 0x0d;
            SerialPort.Write(buffer, 0, buffer.Length);
            SerialPort.ReadExisting();
        }

        int? LastSentServoSpeed = null;

        private DateTime lastUpdate;

        /// <summary>
        /// After the base defaults, role slot 0 is assigned to the left belt and slot 1 to the
        /// right. The ordering is then flagged as configured.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            base.LoadDefaultSettings();
            Settings.ActuatorOrderingSettings.CurrentRoles[0].Role = ActuatorOrdering.ActuatorRole.BeltLeft;
            Settings.ActuatorOrderingSettings.CurrentRoles[1].Role = ActuatorOrdering.ActuatorRole.BeltRight;
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }
    }
}
