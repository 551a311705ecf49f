/*
 * Drives an LED strip over a serial port using the Adalight frame format. Update opens the port
 * when needed, or reopens it when the configured name changes, and then sends one frame. SendData
 * builds that frame from the processed area colors. Every failure path goes through
 * CloseSerialPort, which resets the port and the connection flag so the next Update starts over.
 */
using Simhub.Plugins.SimuLight.Models;
using System;
using System.Linq;
using System.Windows.Media;
using System.IO.Ports;
using TaltaZa;
using SimHub.Logging;

namespace Simhub.Plugins.SimuLight.Core.Outputs
{
    public class AdaLightOutput : IDisposable
    {
        private SHSerialPort sp = null;

        public AdaLightOutputSettings Settings { get; }
        public SimuLightSettings SimulightSettings { get; }

        /// <summary>
        /// This limits how often reopening the port is attempted.
        /// </summary>
        Debouncer Debouncer = new Debouncer(5000);
        public AdaLightOutput(AdaLightOutputSettings settings, SimuLightSettings simulightSettings)
        {
            Settings = settings;
            SimulightSettings = simulightSettings;
        }

        void SendData(AreaBuilder areaBuilder, double sceneLuminosity, bool suspend)
        {
            var count = Settings.LedCount;
            // The frame is a 6-byte header followed by three bytes per LED, so 60 LEDs need 186
            // bytes.
            var outData = new byte[count * 3 + 6];
            outData[0] = (byte)'A';
            outData[1] = (byte)'d';
            outData[2] = (byte)'a';

            // The header stores count minus 1 as high and low bytes, then a check byte. For 60
            // LEDs that is 0x00, 0x3B and 0x3B^0x55 = 0x6E.
            outData[3] = (byte)(((count - 1) >> 8) & 255);
            outData[4] = (byte)((count - 1) & 255);
            outData[5] = (byte)(outData[3] ^ outData[4] ^ 0x55);

            for (int i = 0; i < count; i++)
            {
                // LEDs beyond the number of areas are sent black.
                Color c = areaBuilder.Areas.Count > i
                    ? Settings.ColorProcessor.Process(areaBuilder.Areas[i], sceneLuminosity, Settings.SceneCorrectionSettings, Settings.ColorCorrectionSettings)
                    : System.Windows.Media.Colors.Black;

                // When suspended, colors are still computed but zeros are written, so the strip
                // goes dark while frames keep flowing.
                outData[i * 3 + 6] = suspend ? (byte)0 : c.R;
                outData[i * 3 + 6 + 1] = suspend ? (byte)0 : c.G;
                outData[i * 3 + 6 + 2] = suspend ? (byte)0 : c.B;
            }

            sp.Write(outData, 0, outData.Length);
            // Any bytes the device sent back are read and discarded.
            sp.ReadExisting();
            Settings.IsConnected = true;
        }

        public void Update(AreaBuilder areaBuilder, bool suspend)
        {
            try
            {
                // The port is rebuilt when there is none yet or when the configured name differs,
                // compared without regard to case.
                if (sp == null || !sp.PortName.Equals(Settings.SerialPortName, StringComparison.InvariantCultureIgnoreCase))
                {
                    CloseSerialPort();
                    Debouncer.Debounce(() =>
                    {
                        // The port is opened only if the name is currently listed, so a missing
                        // device produces no open attempt.
                        if (SHSerialPort.GetPortNames().Any(i => i.Equals(Settings.SerialPortName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            sp = new SHSerialPort(Settings.SerialPortName);
                            sp.BaudRate = 115200;
                            sp.WriteTimeout = 2000;
                            sp.Open();
                        }
                    });
                }

                // If the debounced open has not happened, sp is null here, so the else branch
                // reports the device as disconnected.
                if (sp?.IsOpen == true)
                {
                    Settings.IsConnected = true;
                    // With no smoothed luminosity the value is 0, which counts as dark in Auto
                    // mode whenever the trigger is above 0.
                    SendData(areaBuilder, SimulightSettings.SmoothedLuminosity.GetValueOrDefault(), suspend);
                }
                else
                {
                    CloseSerialPort();
                    Settings.IsConnected = false;
                }
            }
            catch (Exception)
            {
                // Any exception, whether from opening or writing, drops the port so the next
                // Update tries again from scratch.
                CloseSerialPort();
            }
        }

        public void Dispose()
        {
            CloseSerialPort();
        }

        private void CloseSerialPort()
        {
            // Close and Dispose are guarded separately so that Dispose still runs after a failed
            // Close.
            try
            {
                sp?.Close();
            }
            catch (Exception)
            {
            }
            try
            {
                sp?.Dispose();
            }
            catch (Exception)
            {
            }
            sp = null;
            Settings.IsConnected = false;
        }
    }
}
