/*
 * Serial output for an OpenSFX AC-servo controller that uses semicolon-terminated text commands.
 * StartInternal always throws a deprecation exception. Before motion it runs a handshake and sends
 * speed parameters. Each update sends a numbered four-axis frame, with a keep-alive after long
 * gaps, and stopping sends a shutdown command and waits for its reply. Communication errors during
 * updates are reported and rethrown.
 */
using System;
using Simhub.Plugins.Motion.Models;
using System.IO.Ports;
using System.Threading;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Ui;
using SimHub.Plugins.Motion.Outputs.SimFeedback.UI;
using SimHub.Plugins.Motion.Geometry;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.SimFeedback
{
    public class SimFeedbackOpenSFXOutput : SerialOutputBase<SimFeedbackOpenSFXOutputSettings>
    {
        /// <summary>
        /// Starts at DateTime.MinValue, so the first update sends both the keep-alive and a frame.
        /// </summary>
        private DateTime lastUpdate;
        private DateTime lastKeepAlive;
        private int updateCounter;

        public override Control SettingsControl => new SimFeedbackOpenSFXOutputSettingsDeprecated() { Output = this };
        public override string Name => "OpenSFX SimFeedback AC-Servo controller";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandSerial.png";

        public override void ResetSetupWarnings()
        {
            this.Settings.ActuatorOrderingSettings.ResetSetupWarnings();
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
            // Discards pending input so that the line read below is the reply to "10;".
            SerialPort.ReadExisting();
            SerialPort.Write("10;");
            SerialPort.ReadTimeout = 500;
            SerialPort.NewLine = ";";
            var response = SerialPort.ReadLine();
            // An exact match is required; any other text, or no ";" within 500 ms, fails the
            // start.
            if (response != "10,Arduino ready") throw new Exception("Wrong SimFeedback response");
            // With default settings this sends "14,34,20,89;", followed by a 2-second sleep.
            SerialPort.Write($"14,{Settings.ControllerAcceleration},{Settings.ControllerMinSpeed},{Settings.ControllerMaxSpeed};");
            Thread.Sleep(2 * 1000);
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, SimFeedbackOpenSFXOutputSettings currentSettings)
        {
            try
            {
                this.SerialPort.ReadExisting();
                var now = DateTime.UtcNow;
                // Every frame sent refreshes lastUpdate, so "15;" goes out only when 2 s or more
                // have passed between updates.
                if ((now - lastUpdate).TotalMilliseconds >= 2 * 1000)
                {
                    SerialPort.Write("15;");
                }
                // Frames are sent at most once per millisecond.
                if ((now - lastUpdate).TotalMilliseconds >= 1)
                {
                    this.updateCounter++;
                    // Format is "3,<counter>,<a0>,<a1>,<a2>,<a3>;", and the counter rises by one
                    // per frame.
                    var updateCommand = $"3,{this.updateCounter},{ToSFXRange(GetAxisValue(geometryResult, 0, currentSettings, false, 0))},{ToSFXRange(GetAxisValue(geometryResult, 1, currentSettings, false, 0))},{ToSFXRange(GetAxisValue(geometryResult, 2, currentSettings, false, 0))},{ToSFXRange(GetAxisValue(geometryResult, 3, currentSettings, false, 0))};";
                    SerialPort.Write(updateCommand);
                    lastUpdate = now;
                }
            }
            catch (Exception e)
            {
                ProcessCommunicationError(e);
                throw;
            }
        }

        /// <summary>
        /// Scales by 4096, truncates toward zero, then clamps: 0.5 gives 2048, -0.25 gives -1024,
        /// and 1.3 gives 5324, clamped to 4096.
        /// </summary>
        private string ToSFXRange(double v) => ((int)(v * 4096)).Clamp(-4096, 4096).ToString();

        protected override void BeforeStoppingMotion()
        {
            Thread.Sleep(500);
            SerialPort.Write("7;");
            SerialPort.ReadTimeout = 5000;
            SerialPort.NewLine = ";";
            var response = SerialPort.ReadLine().Trim();
            var tries = 1;
            // Trace: the first read sets tries to 1 and each further read adds one. The fourth
            // read raises it to 4 and throws before its text is checked, so at most three replies
            // are examined.
            while (!response.StartsWith("7,"))
            {
                response = SerialPort.ReadLine().Trim();
                tries++;
                if (tries > 3)
                {
                    throw new Exception("Could not get shutdown response");
                }
            }
        }
    }
}
