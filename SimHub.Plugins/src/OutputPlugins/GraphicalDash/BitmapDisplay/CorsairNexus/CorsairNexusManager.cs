/*
 * Drives a 640 by 48 pixel HID display over a single stream. OpenDisplay scans devices with the
 * given vendor and product ids, registers each one whose raw report descriptor is 98 bytes long,
 * and opens the chosen device. When touch is enabled, it also starts a background reader that
 * turns input reports into touch points. SetBrightness, SendBitmap and ClearScreen all write
 * through DeviceStream, so they need a successful OpenDisplay first. SendBitmap cuts each 32-bit
 * frame into 121 output reports of at most 254 pixels, and CloseDisplay clears the device and
 * stream so IsLCDOpen reports false again.
 */
using HidSharp;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.CorsairNexus
{
    public class CorsairNexusManager : BitmapDisplayBase<CorsairNexusSettings>, IDisposable
    {
        /// <summary>
        /// Non-null only between a successful OpenDisplay and CloseDisplay; IsLCDOpen uses it as
        /// the open flag.
        /// </summary>
        private HidDevice _OpenedDisplay;
        private HidDevice OpenedDisplay
        {
            get => _OpenedDisplay;
            set
            {
                if (Equals(_OpenedDisplay, value))
                {
                    return;
                }
                _OpenedDisplay = value;
                RaisePropertyChanged(nameof(OpenedDisplay));
            }
        }

        private HidStream _DeviceStream;
        /// <summary>
        /// The stream to the LCD
        /// </summary>
        private HidStream DeviceStream
        {
            get => _DeviceStream;
            set
            {
                if (Equals(_DeviceStream, value))
                {
                    return;
                }
                _DeviceStream = value;
                RaisePropertyChanged(nameof(DeviceStream));
            }
        }

        /// <summary>
        /// Starts at -1, which is outside the clamped 0 to 3 range, so the first SetBrightness call
        /// always sends a packet.
        /// </summary>
        private int lastBrightness = -1;
        /// <summary>
        /// Reused for every report: 8 header bytes plus 254 pixels of 4 bytes each gives exactly
        /// 1024 bytes.
        /// </summary>
        private readonly byte[] pictureDataBuffer = new byte[1024];

        /// <summary>
        /// 640 by 48 is 30720 pixels, the same bound SendBitmap stops at.
        /// </summary>
        public CorsairNexusManager(CorsairNexusSettings settings) : base(640, 48, "CorsairNexus", settings, 300, 25)
        {
        }

        protected override bool IsLCDOpen()
        {
            return OpenedDisplay != null;
        }

        protected override void OpenDisplay()
        {
            HidStream stream;
            try
            {
                var lcds = DeviceList.Local.GetHidDevices(0x1B1C, 0x1B8E).ToList(); //Corsair vendor id

                HidDevice lcd = null;

                // The first pass registers every matching serial with the device lister, even ones
                // that will not be opened, so any of them can be picked as the requested id.
                foreach (var device in lcds)
                {
                    var desc = device.GetRawReportDescriptor();

                    if (desc.Length == 98)
                    {
                        DeviceLister(Settings.SubFamilyId).AddKnownDevice(device.GetSerialNumber());
                    }
                }

                // The second pass keeps the last match. With no requested id, the last 98-byte
                // device in the list wins; otherwise only the device whose serial equals the
                // requested id is taken.
                foreach (var device in lcds)
                {
                    var desc = device.GetRawReportDescriptor();
                    if (desc.Length == 98)
                    {
                        if (string.IsNullOrWhiteSpace(Settings.RequestedId) || device.GetSerialNumber() == Settings.RequestedId)
                        {
                            lcd = device;
                        }
                    }
                }

                if (lcd != null)
                {
                    stream = lcd.Open();

                    // An infinite read timeout lets the touch reader block until the next input
                    // report arrives.
                    stream.ReadTimeout = Timeout.Infinite;
                    stream.WriteTimeout = 10000;

                    if (Settings.EnableTouch)
                    {
                        // The reader gets the local stream rather than the property, and keeps
                        // running until a read on it throws, such as after CloseDisplay closes the
                        // stream.
                        Task.Run(() => { Readtouch(stream); }); //yep we're doing async in a synchrone method
                    }

                    ConnectedId = lcd.GetSerialNumber();
                    ModelName = "Corsair Nexus";

                    OpenedDisplay = lcd;
                    DeviceStream = stream;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Loops on blocking reads for the life of the stream. The x position is a little-endian
        /// 16-bit value in bytes 8 and 9, so bytes 0x2C and 0x01 give 300. Any exception ends the
        /// loop silently, and touch input stops until OpenDisplay starts a new reader.
        /// </summary>
        private void Readtouch(HidStream DeviceStream)
        {
            try
            {
                while (true)
                {
                    var touch = DeviceStream.Read();

                    int x = (touch[9] << 8) + touch[8];

                    //normally y is in the packet, but it always returns 255
                    //we'll use the vertical center of the display instead
                    if (x > 0)
                    {
                        // An x above 0 reports a single pressed point with id 0 at the display's
                        // vertical middle.
                        ProcessTouch(new[] { new SimHub.BitmapDisplay.Core.BitmapTouchPoint(0, new Point(x, DisplayHeight / 2), SimHub.BitmapDisplay.Core.BitmapTouchPointState.Pressed) });
                    }
                    else
                    {
                        // An x of 0 passes an empty array, so no point is reported as pressed.
                        ProcessTouch(new SimHub.BitmapDisplay.Core.BitmapTouchPoint[0]);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Touch points are pushed from the reader thread through the array overload, so this
        /// parameterless hook does nothing.
        /// </summary>
        protected override void ProcessTouch()
        {
        }

        /// <summary>
        /// The finally block clears the device and stream even when Close or Dispose throws, so
        /// IsLCDOpen turns false either way.
        /// </summary>
        protected override void CloseDisplay()
        {
            try
            {
                DeviceStream?.Close();
                DeviceStream?.Dispose();
                ConnectedId = null;
                ModelName = null;
            }
            catch
            {
            }
            finally
            {
                DeviceStream = null;
                OpenedDisplay = null;
            }
        }

        protected override void ClearScreen()
        {
            // no other way than sending blank
            var buffer = new byte[DisplayWidth * DisplayHeight * 4];
            // A zeroed buffer reaches the device as black pixels with alpha 0xFF, because
            // SendBitmap takes only the color channels from the source.
            SendBitmap(buffer, DisplayWidth, DisplayHeight, false);
        }

        protected override void SetBrightness(int brightness)
        {
            // Clamped to 0 to 3, matching the settings' MaxBrightness, then used as an index into
            // the four-entry table below; a level of 2 becomes 16.
            brightness = brightness.Clamp(0, 3);

            // Only a changed level sends a feature report, so repeated calls with the same value
            // send nothing.
            if (lastBrightness != brightness)
            {
                lastBrightness = brightness;

                var brightnessSetupPacket = new byte[32];
                brightnessSetupPacket[0] = 3;
                brightnessSetupPacket[1] = 1;

                //brightness
                brightnessSetupPacket[2] = new byte[] { 1, 4, 16, 64 }[brightness];

                brightnessSetupPacket[3] = 1;
                brightnessSetupPacket[4] = 120;
                brightnessSetupPacket[5] = 0;
                brightnessSetupPacket[6] = 192;
                brightnessSetupPacket[7] = 3;

                DeviceStream.SetFeature(brightnessSetupPacket);
            }
        }

        /// <summary>
        /// Treats bmp as 32-bit pixels with red in bits 16 to 23, green in bits 8 to 15 and blue in
        /// bits 0 to 7. Width, height and flip are not used, so the frame must be 640 by 48. Report
        /// n carries pixels n*254 to n*254+253, written as blue, green, red, then 0xFF.
        /// </summary>
        unsafe protected override void SendBitmap(byte[] bmp, int width, int height, bool flip)
        {
            fixed (byte* pinnedPointer = &bmp[0])
            {
                pictureDataBuffer[0] = 02;
                pictureDataBuffer[1] = 05;
                pictureDataBuffer[2] = 0x1f;

                pictureDataBuffer[3] = 0x00;
                pictureDataBuffer[4] = 0x00;
                pictureDataBuffer[5] = 0x00;
                pictureDataBuffer[6] = 0xF8;
                pictureDataBuffer[7] = 0x03;

                fixed (byte* pictureDataBufferPointer = &pictureDataBuffer[0])
                {
                    uint* pBmp = (uint*)pinnedPointer;

                    for (int line = 0; line <= 120; line++)
                    {
                        // Only bytes 3, 4 and 6 of the header change between reports; the other
                        // header bytes keep the values set above.
                        pictureDataBuffer[4] = (byte)line;

                        if (line != 120)
                        {
                            pictureDataBuffer[3] = 0x00;
                            pictureDataBuffer[6] = 0xF8;
                        }
                        else
                        {
                            // The final report, index 120, holds the 240 pixels left after 120
                            // full reports of 254, and uses its own values in bytes 3 and 6.
                            pictureDataBuffer[3] = 0x01;
                            pictureDataBuffer[6] = 0xC0;
                        }

                        for (int j = 0; j < 254; j++)
                        {
                            // Stops at 30720 pixels, the 640 by 48 frame. Only report 120 reaches
                            // this bound, since 121 times 254 is 30734, and the bytes after its
                            // 240th pixel keep what report 119 left there.
                            if (((line * 254) + j) >= 30720)
                            {
                                break;
                            }

                            var pixel = pBmp[(line * 254) + j];

                            uint R = (pixel & 0xFF0000) >> 16;
                            uint G = (pixel & 0xFF00) >> 8;
                            uint B = (pixel & 0xFF);

                            pictureDataBufferPointer[8 + (j * 4) + 0] = (byte)B;
                            pictureDataBufferPointer[8 + (j * 4) + 1] = (byte)G;
                            pictureDataBufferPointer[8 + (j * 4) + 2] = (byte)R;
                            pictureDataBufferPointer[8 + (j * 4) + 3] = 0xFF;
                        }

                        DeviceStream.Write(pictureDataBuffer);
                    }
                }
            }
            // Flushed once, after all 121 reports are written.
            DeviceStream.Flush();
        }

        /// <summary>
        /// Returns null because touch arrives through the reader thread rather than by polling.
        /// </summary>
        protected override SimHub.BitmapDisplay.Core.BitmapTouchPoint[] GetTouchPoints()
        {
            return null;
        }
    }
}
