/*
 * Talks a semicolon-terminated text protocol to a four-axis controller at 460800 baud.
 * StartInternal always throws, marking this native output as deprecated. The motion hooks
 * handshake with "10;" and send the speed limits. Each update then sends the four axis positions
 * as text with a running counter. Stopping sends "7;" and waits for a matching reply.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.SimFeedback.UI;
using SimHub.Plugins.Motion.Setup.Review;
using TaltaZa.Extensions;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.SimFeedback
{
    public class SimFeedbackOpenSFXOutput : SerialOutputBase<SimFeedbackOpenSFXOutputSettings>
    {
        /// <summary>
        /// lastUpdate starts at DateTime's default, so the first update passes both time checks: it
        /// sends "15;" and then the first position message with counter 1.
        /// </summary>
        private DateTime lastUpdate;
        private DateTime lastKeepAlive;
        private int updateCounter;
        public override Control SettingsControl => new SimFeedbackOpenSFXOutputSettingsDeprecated { Output = this };

        public override string Name => "OpenSFX SimFeedback AC-Servo controller";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandSerial.png";

        public override void ResetSetupWarnings()
        {
            Settings.ActuatorOrderingSettings.ResetSetupWarnings();
        }

        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            serialPort.BaudRate = 460800;
        }

        protected override void AfterSerialOpen(ISerialPort serialPort)
        {
        }

        protected override void StartInternal()
        {
            throw new Exception("The native sim feedback output is deprecated");
        }

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            SerialPort.ReadExisting();
            SerialPort.Write("10;");
            SerialPort.ReadTimeout = 500;
            SerialPort.NewLine = ";";
            // ReadLine uses the ";" set just above, so the reply arrives without its terminator
            // and must match exactly; any other text aborts the start.
            var response = SerialPort.ReadLine();
            if (response != "10,Arduino ready")
            {
                throw new Exception("Wrong SimFeedback response");
            }
            // With default settings this writes "14,34,20,89;", then sleeps 2 seconds before
            // motion begins.
            SerialPort.Write($"14,{Settings.ControllerAcceleration},{Settings.ControllerMinSpeed},{Settings.ControllerMaxSpeed};");
            Thread.Sleep(2000);
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, SimFeedbackOpenSFXOutputSettings currentSettings)
        {
            try
            {
                // Reads and drops any pending input; the returned text is not used.
                SerialPort.ReadExisting();
                var now = DateTime.UtcNow; 
                // "15;" goes out only when 2 seconds have passed since the last position message.
                // lastUpdate is refreshed below on nearly every call, so it is sent only after a
                // long gap between updates.
                if ((now - lastUpdate).TotalMilliseconds >= 2000)
                {
                    SerialPort.Write("15;");
                }

                if ((now - lastUpdate).TotalMilliseconds >= 1)
                {
                    updateCounter++;
                    var message = $"3,{updateCounter},{ToSFXRange(GetAxisValue(geometryResult, 0, currentSettings, false))},{ToSFXRange(GetAxisValue(geometryResult, 1, currentSettings, false))},{ToSFXRange(GetAxisValue(geometryResult, 2, currentSettings, false))},{ToSFXRange(GetAxisValue(geometryResult, 3, currentSettings, false))};";
                    SerialPort.Write(message);
                    lastUpdate = now;
                }
                
            }
            catch (Exception ex)
            {
                ProcessCommunicationError(ex);
                throw;
            }
        }

        private string ToSFXRange(double v)
        {
            // Scales to ±4096 by truncating toward zero, then clamps: 0.5 gives 2048, -0.3 gives
            // -1228, and 1.2 gives 4915, clamped to 4096.
            return ((int)(v * 4096)).Clamp(-4096,4096).ToString();
        }

        protected override void BeforeStoppingMotion()
        {
            Thread.Sleep(500);
            SerialPort.Write("7;");
            SerialPort.ReadTimeout = 5000;
            SerialPort.NewLine = ";";
            var response = SerialPort.ReadLine().Trim();
            var i = 1;
            // The first reply counts as attempt 1. A reply starting with "7," must arrive within
            // the first three, since reading a fourth throws whatever it contains.
            while (!response.StartsWith("7,"))
            {
                response = SerialPort.ReadLine().Trim();
                i++;
                if (i > 3)
                {
                    throw new Exception("Could not get shutdown response");
                }
            }
        }
    }
}
