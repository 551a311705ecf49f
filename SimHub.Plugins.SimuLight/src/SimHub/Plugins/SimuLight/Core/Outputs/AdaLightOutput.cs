/*
 * Sends processed screen colours to an LED strip over a serial port. Update reopens the port when
 * needed and then writes one frame per call: a six-byte header and three bytes per LED, each
 * colour coming from its capture area through the ColorProcessor and passed with the matching
 * colorResult entry to LedResult.AlphaBlend. Closing tries to blank the strip first, then closes
 * and disposes the port and marks Settings disconnected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using SimHub.Plugins.DataPlugins.RGBDriver;
using SimHub.Plugins.SimuLight.Models;
using GameReaderCommon;
using Newtonsoft.Json;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.SimuLight.Core.Outputs
{
    public class AdaLightOutput : IDisposable
    {
        public AdaLightOutputSettings Settings { get; }
        public SimuLightSettings SimulightSettings { get; }

        private TaltaZa.Debouncer Debouncer = new TaltaZa.Debouncer(5000);

        public AdaLightOutput(AdaLightOutputSettings settings, SimuLightSettings simulightSettings)
        {
            Settings = settings;
            SimulightSettings = simulightSettings;
        }

        SHSerialPort sp;

        private void ClearLeds()
        {
            int number = Settings.LedCount;
            // Frame layout: three fixed bytes, then LedCount − 1 as high and low bytes, a check
            // byte that XORs those two with 0x55, then all-zero RGB triples, which blanks the
            // strip.
            byte[] data = new byte[number * 3 + 6];
            data[0] = 0x41;
            data[1] = 0x64;
            data[2] = 0x61;
            data[3] = (byte)(number - 1 >> 8);
            data[4] = (byte)(number - 1 & 0xFF);
            data[5] = (byte)(data[3] ^ data[4] ^ 0x55);
            for (int i = 0; i < number; i++)
            {
                data[i * 3 + 6] = 0;
                data[i * 3 + 6 + 1] = 0;
                data[i * 3 + 6 + 2] = 0;
            }

            sp.Write(data, 0, data.Length);
            sp.ReadExisting();
        }

        private void SendData(AreaBuilder areaBuilder, double sceneLuminosity, bool suspend, Color[] colorResult)
        {
            int number = Settings.LedCount;
            byte[] data = new byte[number * 3 + 6];
            data[0] = 0x41;
            data[1] = 0x64;
            data[2] = 0x61;
            // Example: LedCount 300 gives 299 = 0x012B, so bytes 3 to 5 are 0x01, 0x2B and 0x01 ^
            // 0x2B ^ 0x55 = 0x7F, in a 906-byte frame.
            data[3] = (byte)(number - 1 >> 8);
            data[4] = (byte)(number - 1 & 0xFF);
            data[5] = (byte)(data[3] ^ data[4] ^ 0x55);
            for (int i = 0; i < number; i++)
            {
                // LEDs beyond the number of capture areas start from black before blending.
                System.Windows.Media.Color color = areaBuilder.Areas.Count > i ? Settings.ColorProcessor.Process(areaBuilder.Areas[i], sceneLuminosity, Settings.SceneCorrectionSettings, Settings.ColorCorrectionSettings) : System.Windows.Media.Colors.Black;
                System.Drawing.Color screenColor = colorResult.ItemAtIndexOrDefault(i, Color.Transparent);
                var resultColor = LedResult.AlphaBlend(color.ToDrawingColor(), screenColor);
                // When suspended the frame is still built and sent, but every channel is written
                // as zero.
                data[i * 3 + 6] = suspend ? (byte)0 : resultColor.R;
                data[i * 3 + 6 + 1] = suspend ? (byte)0 : resultColor.G;
                data[i * 3 + 6 + 2] = suspend ? (byte)0 : resultColor.B;
            }
            sp.Write(data, 0, data.Length);
            sp.ReadExisting();
            Settings.IsConnected = true;
        }

        public void Update(AreaBuilder areaBuilder, bool suspend, Color[] colorResult)
        {
            try
            {
                // Reopens when there is no port, or when the configured name (compared
                // case-insensitively) or baud rate no longer matches the open one.
                if (sp == null || (!sp.PortName.Equals(Settings.SerialPortName, StringComparison.InvariantCultureIgnoreCase) || sp?.BaudRate != Settings.BaudRate))
                {
                    CloseSerialPort();
                    // Opening is handed to the Debouncer and happens only if the name is among the
                    // system's port names, so sp can still be null below; the frame is then
                    // skipped and IsConnected set false.
                    Debouncer.Debounce(() =>
                    {
                        if (TaltaZa.Serial.SerialPortDescriptionHelper.GetPortNames().Any((i) => i.Equals(Settings.SerialPortName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            sp = new SHSerialPort(Settings.SerialPortName).SetUsage("Adalight");
                            sp.BaudRate = Settings.BaudRate;
                            sp.WriteTimeout = 2000;
                            sp.Open();
                        }
                    });
                }

                if (sp?.IsOpen ?? false)
                {
                    Settings.IsConnected = true;
                    // A missing luminosity becomes 0, which in Auto dark mode selects dark
                    // whenever the trigger is positive.
                    SendData(areaBuilder, SimulightSettings.SmoothedLuminosity.GetValueOrDefault(), suspend, colorResult);
                }
                else
                {
                    CloseSerialPort();
                    Settings.IsConnected = false;
                }
            }
            catch
            {
                // Any failure while opening or sending drops the port, so the next Update starts
                // the reopen path again.
                CloseSerialPort();
            }
        }

        public void Dispose()
        {
            CloseSerialPort();
        }

        private void CloseSerialPort()
        {
            try
            {
                // Separate try blocks let the port still be closed, disposed and cleared when
                // blanking fails.
                if (sp?.IsOpen ?? false)
                {
                    ClearLeds();
                }
            }
            catch { }
            try
            {
                sp?.Close();
            }
            catch { }
            try
            {
                sp?.Dispose();
            }
            catch { }
            sp = null;
            Settings.IsConnected = false;
        }
    }
}
