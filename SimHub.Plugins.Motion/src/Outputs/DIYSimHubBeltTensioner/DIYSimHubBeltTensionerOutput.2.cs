/*
 * Drives a serial belt-tensioner controller at 250000 baud. On start it waits for the controller's
 * first line, asks for the firmware version and motor count, then sends running speed and
 * acceleration from settings. Any failure during that handshake marks the connection failed and
 * closes the port. Each update packs both axis positions into one binary frame, optionally
 * remapped through a rotation compensation curve. Every frame uses the layout 0xFF 0xFF, a command
 * byte, payload, then bytes 10 and 13, and most writes are followed by draining whatever the
 * controller sent back.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.DIYSimHubBeltTensioner.UI;
using SimHub.Plugins.Motion.Outputs.Serial;
using SimHub.Plugins.Motion.Setup.Review;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.DIYSimHubBeltTensioner
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DIYSimHubBeltTensionerOutput : SerialOutputBase<DIYSimHubBeltTensionerOutputSettings>
    {
        public DIYSimHubBeltTensionerOutput()
        {
            // Both review steps are registered as required for this output.
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Options, ReviewDefaultBehaviour.Required);
        }

        [JsonIgnore]
        public override string Name => "SimHub DIY Belt Tensioner";

        [JsonIgnore]
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandSimHub.png";

        /// <summary>
        /// Each read builds a new settings control bound to this output instance.
        /// </summary>
        public override Control SettingsControl
        {
            get
            {
                return new DIYSimHubBeltTensionerSettings
                {
                    Output = this
                };
            }
        }

        /// <summary>
        /// Two axes; this sets the size of every position, speed and acceleration frame and how
        /// many motors the update loop reads.
        /// </summary>
        protected override int ProtocolAxis => 2;
        int? LastSentServoSpeed;
        DateTime lastUpdate;

        protected override void StartInternal()
        {
            base.StartInternal();
            // The handshake only runs when the base start left an open port. The 3 s timeout
            // bounds every ReadLine below, so a silent controller raises TimeoutException into the
            // catch rather than blocking forever.
            if (SerialPort?.IsOpen == true)
            {
                try
                {
                    SerialPort.ReadTimeout = 3000;
                    SerialPort.NewLine = "\r\n";
                    // Reads and discards one line from the controller before any query is sent.
                    SerialPort.ReadLine();
                    CurrentVersion = GetVersion();
                    InstalledMotors = GetMotorCount();
                    MotionLogging.Current.Info($"{CompleteName} : DIY Belt tensionner connected : firmware v{CurrentVersion}, {InstalledMotors}motors");
                    // Speed and acceleration are sent only after both queries succeed, so a
                    // controller that fails the handshake never receives them.
                    SendActuatorSpeed(Settings.StepperFrequency);
                    SendActuatorAcceleration(Settings.StepperAcceleration);
                }
                catch (Exception ex)
                {
                    LastErrorMessage = "Could not connect to controller : " + ex.Message;
                    MotionLogging.Current.Error($"{CompleteName} :{LastErrorMessage}");
                    ConnectionState = Contracts.OutputConnectionState.Failure;
                    CloseSerialPort();
                }
            }
        }

        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            base.KeepAliveInternal(geometryResult);
            // Drains pending input so controller replies do not pile up in the receive buffer
            // between updates.
            SerialPort.ReadExisting();
        }

        protected override int BaudRate => 250000;
        string currentVersion;
        int installedMotors;

        public string CurrentVersion
        {
            get => currentVersion;
            private set => currentVersion = value;
        }

        public int InstalledMotors
        {
            get => installedMotors;
            private set => installedMotors = value;
        }

        /// <summary>
        /// Maps a linear travel fraction to a rotation fraction by treating travel as linear in the
        /// cosine of an arm angle between minAngleDeg and maxAngleDeg. The cosine is interpolated
        /// linearly, acos recovers the angle, and the angle is normalised back to 0..1. With the 40
        /// to 140 degree defaults: 0 gives 0; 0.5 gives cosine 0, so 90 degrees and 0.5; 0.25 gives
        /// acos(0.383), about 67.5 degrees and 0.275; 1 gives 1.
        /// </summary>
        public static double LinearPercentToRotationPercent(double linearPercent, double minAngleDeg = 40, double maxAngleDeg = 140)
        {
            // Clamping keeps the Acos argument between cosMin and cosMax.
            linearPercent = Math.Max(0, Math.Min(1, linearPercent));
            double minAngleRad = minAngleDeg * Math.PI / 180;
            double maxAngleRad = maxAngleDeg * Math.PI / 180;
            double cosMin = Math.Cos(minAngleRad);
            double cosMax = Math.Cos(maxAngleRad);
            return (Math.Acos(cosMin - linearPercent * (cosMin - cosMax)) - minAngleRad) / (maxAngleRad - minAngleRad);
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, DIYSimHubBeltTensionerOutputSettings currentSettings)
        {
            try
            {
                // Two axes give 9 bytes: header at 0 and 1, command at 2, axis 0 at 3 and 4, axis
                // 1 at 5 and 6, then 10 and 13 at 7 and 8.
                byte[] message = new byte[ProtocolAxis * 2 + 4 + 1];
                message[0] = 0xFF;
                message[1] = 0xFF;
                message[2] = 1 /*Command position*/;
                int i = 0;
                for (int motor = 0; motor < ProtocolAxis; motor++)
                {
                    double axisValue = GetAxisValue(geometryResult, motor, currentSettings);
                    if (Settings.UseRotationCompensation)
                    {
                        axisValue = CorrectDisplacement(axisValue);
                    }
                    // Each 16-bit value is written big-endian: the high byte at i*2+3 and the low
                    // byte right after it.
                    ushort axisValueOn16Bits = BitDepthConversions.ConvertTo16Bits(axisValue);
                    message[1 + i * 2 + 2 + 1] = (byte)(axisValueOn16Bits & 0xFF);
                    message[i * 2 + 2 + 1] = (byte)((axisValueOn16Bits >> 8) & 0xFF);
                    i++;
                }
                message[message.Length - 2] = 10;
                message[message.Length - 1] = 13;
                SerialPort.Write(message, 0, message.Length);
                SerialPort.ReadExisting();
            }
            catch (Exception ex)
            {
                // The error is reported to the base class and then rethrown, so the caller still
                // sees the failure.
                ProcessCommunicationError(ex);
                throw;
            }
        }

        private string GetVersion()
        {
            return ReadString(14 /*Read firmware version*/);
        }

        private int GetMotorCount()
        {
            return ReadInt(10 /*Read motors count*/);
        }

        /// <summary>
        /// Takes the text after the last colon of the reply and parses it. A reply with no number
        /// there makes int.Parse throw, which StartInternal turns into a connection failure.
        /// </summary>
        private int ReadInt(byte command)
        {
            string response = ReadString(command);
            string intValue = response.Split(':').Last();
            return int.Parse(intValue);
        }

        private string ReadString(byte command)
        {
            // Clears stale input first so the ReadLine below returns the reply to this command,
            // not an earlier one.
            SerialPort.ReadExisting();
            // A query frame has no payload: header, command, then 10 and 13.
            byte[] message = new byte[4 + 1];
            message[0] = 0xFF;
            message[1] = 0xFF;
            message[2] = command;
            message[message.Length - 2] = 10;
            message[message.Length - 1] = 13;
            SerialPort.Write(message, 0, message.Length);
            string response = SerialPort.ReadLine();
            return response;
        }

        private void SendActuatorSpeed(int runningServoSpeed)
        {
            byte[] message = new byte[ProtocolAxis * 2 + 4 + 1];
            message[0] = 0xFF;
            message[1] = 0xFF;
            message[2] = 2 /*Command running speed*/;
            int i = 0;
            for (int motor = 0; motor < ProtocolAxis; motor++)
            {
                // Every axis gets the same speed. Only its low 16 bits fit in the two bytes, and
                // the default of 24000 fits intact.
                int axisValueOn16Bits = runningServoSpeed;
                message[1 + i * 2 + 2 + 1] = (byte)(axisValueOn16Bits & 0xFF);
                message[i * 2 + 2 + 1] = (byte)((axisValueOn16Bits >> 8) & 0xFF);
                i++;
            }
            message[message.Length - 2] = 10;
            message[message.Length - 1] = 13;
            SerialPort.Write(message, 0, message.Length);
            SerialPort.ReadExisting();
        }

        private void SendActuatorAcceleration(int runningServoSpeed)
        {
            // 13 bytes: each axis gets four big-endian bytes, axis 0 at 3 to 6 and axis 1 at 7 to
            // 10, then 10 and 13 at 11 and 12.
            byte[] message = new byte[ProtocolAxis * 4 + 4 + 1];
            message[0] = 0xFF;
            message[1] = 0xFF;
            message[2] = 3 /*Command running acceleration*/;
            int i = 0;
            for (int motor = 0; motor < ProtocolAxis; motor++)
            {
                uint axisValueOn32Bits = (uint)runningServoSpeed;
                message[i * 4 + 2 + 1] = (byte)((axisValueOn32Bits >> 24) & 0xFF);
                message[1 + i * 4 + 2 + 1] = (byte)((axisValueOn32Bits >> 16) & 0xFF);
                message[2 + i * 4 + 2 + 1] = (byte)((axisValueOn32Bits >> 8) & 0xFF);
                message[3 + i * 4 + 2 + 1] = (byte)(axisValueOn32Bits & 0xFF);
                i++;
            }
            message[message.Length - 2] = 10;
            message[message.Length - 1] = 13;
            SerialPort.Write(message, 0, message.Length);
            SerialPort.ReadExisting();
        }

        /// <summary>
        /// Treats the displacement as lying in -1..1: it shifts the value into 0..1 for the curve,
        /// rounds to six decimals, then maps back. 0 stays 0, while -0.5 becomes 0.25, then 0.275,
        /// then -0.45.
        /// </summary>
        public static double CorrectDisplacement(double displacement)
        {
            return (Math.Round(LinearPercentToRotationPercent((displacement / 2 + 0.5)), 6) - 0.5) * 2;
        }

        public override void LoadDefaultSettings()
        {
            base.LoadDefaultSettings();
            // Role slots 0 and 1 correspond to the two protocol axes.
            Settings.ActuatorOrderingSettings.CurrentRoles[0].Role = Outputs.ActuatorOrdering.ActuatorRole.BeltLeft;
            Settings.ActuatorOrderingSettings.CurrentRoles[1].Role = Outputs.ActuatorOrdering.ActuatorRole.BeltRight;
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }

    }
}
