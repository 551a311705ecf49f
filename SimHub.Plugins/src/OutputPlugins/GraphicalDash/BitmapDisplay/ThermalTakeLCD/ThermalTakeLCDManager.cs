/*
 * Drives a 480 by 128 pixel HID display that takes its frames as JPEG data. OpenDisplay needs two
 * interfaces with the same serial, one with a 1025-byte output report for images and one with a
 * 441-byte report for control, and opens nothing unless both are found. SendBitmap copies the raw
 * frame into a reused Bitmap, optionally rotating it 180 degrees, then encodes it as JPEG at
 * quality 95 and writes it in 1020-byte chunks. SetBrightness writes to the control stream
 * instead. A failure while sending disposes both streams, closes the display and rethrows.
 */
using HidSharp;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.ThermalTakeLCD
{
    public class ThermalTakeLCDManager : BitmapDisplayBase<CorsairNexus.ThermalTakeLCDSettings>, IDisposable
    {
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
            get { return _DeviceStream; }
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

        private HidStream _ControlDeviceStream;
        /// <summary>
        /// The second HID interface of the same device; only SetBrightness writes to it.
        /// </summary>
        public HidStream ControlDeviceStream
        {
            get { return _ControlDeviceStream; }
            private set
            {
                if (Equals(_ControlDeviceStream, value))
                {
                    return;
                }
                _ControlDeviceStream = value;
                RaisePropertyChanged(nameof(ControlDeviceStream));
            }
        }


        /// <summary>
        /// Maps to RtlMoveMemory, which copies Length bytes from source to dest.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr source, Int32 Length);
        /// <summary>
        /// Native helper that writes the source ARGB pixels into target, rotated by 180 degrees.
        /// </summary>
        [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "Rotate180ARGB", CallingConvention = CallingConvention.Cdecl)]
        static extern void Rotate180ARGB(IntPtr sourcePointer, Int32 sourceWidth, Int32 sourceHeight, IntPtr target);

        /// <summary>
        /// Returns the first installed encoder whose FormatID matches the format's Guid, or null
        /// when none does.
        /// </summary>
        public static ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            return ImageCodecInfo.GetImageEncoders().ToList().Find(codec => codec.FormatID == format.Guid);
        }
        private ImageCodecInfo codecInfo = ThermalTakeLCDManager.GetEncoderInfo(ImageFormat.Jpeg);
        /// <summary>
        /// Reused frame target whose 480 by 128 size matches the base size; a Bitmap built this way
        /// is 32-bit ARGB, the same format LockBits asks for.
        /// </summary>
        Bitmap bmpbuffer = new Bitmap(480, 128);

        private int lastBrightness = -1;
        private readonly byte[] pictureDataBuffer = new byte[4132];
        /// <summary>
        /// One output report: byte 0 is never written and stays 0, bytes 1 to 4 form a header, and
        /// bytes 5 to 1024 carry up to 1020 bytes of JPEG data.
        /// </summary>
        private readonly byte[] buffer = new byte[1025];

        public ThermalTakeLCDManager(CorsairNexus.ThermalTakeLCDSettings settings) : base(480, 128, "ThermaltakeLCD", settings, 300, 25)
        {
        }

        protected override bool IsLCDOpen()
        {
            return OpenedDisplay != null;
        }

        protected override void OpenDisplay()
        {
            try
            {
                var lcds = DeviceList.Local.GetHidDevices(0x264A, 0x233D).ToList(); //Thermaltake vendor id

                HidDevice lcd = null;
                HidDevice ctrlDevice = null;

                foreach (var device in lcds)
                {
                    device.GetRawReportDescriptor();

                    // Devices whose largest output report is 1025 bytes are the ones used for
                    // images, and each is registered as a selectable id.
                    if (device.GetMaxOutputReportLength() == 1025)
                    {
                        DeviceLister(Settings.SubFamilyId).AddKnownDevice(device.GetSerialNumber());
                    }
                }
                foreach (var device in lcds)
                {
                    if (device.GetMaxOutputReportLength() == 1025)
                    {
                        if (string.IsNullOrWhiteSpace(Settings.RequestedId) || device.GetSerialNumber() == Settings.RequestedId)
                        {
                            lcd = device;
                            // The last match wins. The control device is the 441-byte interface
                            // with the same serial, or null if there is none, which keeps the
                            // display closed.
                            ctrlDevice = lcds.FirstOrDefault(i => i.GetMaxOutputReportLength() == 441 && i.GetSerialNumber() == device.GetSerialNumber());
                        }
                    }
                }

                // Both interfaces must exist, so a device with only the image interface is listed
                // but never opened.
                if (lcd != null && ctrlDevice != null)
                {
                    var stream = lcd.Open();

                    stream.ReadTimeout = Timeout.Infinite;
                    stream.WriteTimeout = 10000;

                    var controlStream = ctrlDevice.Open();

                    controlStream.ReadTimeout = Timeout.Infinite;
                    controlStream.WriteTimeout = 10000;

                    ConnectedId = lcd.GetSerialNumber();
                    ModelName = "ThermaltakeLCD";

                    OpenedDisplay = lcd;
                    DeviceStream = stream;
                    ControlDeviceStream = controlStream;
                }
            }
            catch
            {

            }
        }

        protected override void ProcessTouch()
        {
        }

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
            SendBitmap(buffer, DisplayWidth, DisplayHeight, false);
        }

        protected override void SetBrightness(int brightness)
        {
            // Sends only when the value changed since the last call. The value is not clamped
            // here; it is scaled through a double and cast to byte, which truncates, so 75 goes
            // out as 75 in byte 5.
            if (lastBrightness != brightness)
            {
                var brightnessSetupPacket = new byte[128];
                brightnessSetupPacket[0] = 0x00;
                brightnessSetupPacket[1] = 0x12;
                brightnessSetupPacket[2] = 0x01;
                brightnessSetupPacket[4] = 0x80;
                //brightness
                brightnessSetupPacket[5] = (byte)((brightness / 100d) * 100d);

                ControlDeviceStream.Write(brightnessSetupPacket);
            }

            lastBrightness = brightness;
        }

        /// <summary>
        /// Width and height are passed only to the rotation helper. The plain copy path moves
        /// bmp.Length bytes, so bmp must be no larger than 480 by 128 by 4, which is 245760 bytes.
        /// </summary>
        unsafe protected override void SendBitmap(byte[] bmp, int width, int height, bool flip)
        {
            try
            {
                BitmapData bitmapData = this.bmpbuffer.LockBits(new Rectangle(0, 0, this.bmpbuffer.Width, this.bmpbuffer.Height
                    ), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                fixed (byte* pinnedPointer = &bmp[0])
                {
                    try
                    {
                        if (flip)
                        {
                            Rotate180ARGB((IntPtr)pinnedPointer, width, height, bitmapData.Scan0);
                        }
                        else
                        {
                            CopyMemory((bitmapData.Scan0), (IntPtr)pinnedPointer, bmp.Length);
                        }
                    }
                    finally
                    {
                        // Unlocked in finally so the Bitmap stays usable for Save and for later
                        // frames even when the copy throws.
                        this.bmpbuffer.UnlockBits(bitmapData);
                    }
                }

                var encParams = new EncoderParameters(1);
                encParams.Param[0] = new EncoderParameter(Encoder.Quality, 95L);

                using (var stream = new MemoryStream())
                {
                    this.bmpbuffer.Save(stream, this.codecInfo, encParams);

                    var length = stream.Length;

                    // The number of reports needed at 1020 bytes each; a 25000-byte JPEG gives
                    // 24.5, which rounds up to 25.
                    var nbFrames = Math.Ceiling((double)length / 1020);

                    // Rewinds after Save so the reads start at the first JPEG byte.
                    stream.Position = 0;

                    var bytesSent = 0;
                    for (int i = 0; i < nbFrames; i++)
                    {
                        // The first report carries the total report count in byte 2 and 0x80 in
                        // byte 4, while later reports carry their own index in byte 2. The byte
                        // cast keeps only the low 8 bits of either value.
                        if (i == 0)
                        {
                            this.buffer[1] = 8;
                            this.buffer[2] = (byte)nbFrames;
                            this.buffer[3] = 0;
                            this.buffer[4] = 0x80;
                        }
                        else
                        {
                            this.buffer[1] = 8;
                            this.buffer[2] = (byte)i;
                            this.buffer[3] = 0;
                            this.buffer[4] = 0;
                        }

                        // Reads at most 1020 bytes into offset 5. In the 25000-byte example, the
                        // last report gets 25000 minus 24 times 1020, which is 520 bytes.
                        var len = stream.Read(this.buffer, 5, (int)Math.Min(1020, length - bytesSent));
                        var sizeToClear = this.buffer.Length - (len + 5);
                        // Zeroes everything after the new data so bytes from the previous, longer
                        // chunk are not sent again; the start index works out to len + 5.
                        Array.Clear(buffer, buffer.Length - sizeToClear, sizeToClear);

                        bytesSent += len;
                        DeviceStream.Write(this.buffer);
                    }
                }
            }
            catch
            {
                // Any failure disposes both streams and closes the display, leaving IsLCDOpen
                // false, then rethrows so the caller sees the error.
                DeviceStream?.Dispose();
                ControlDeviceStream?.Dispose();
                CloseDisplay();
                throw;
            }
        }

        /// <summary>
        /// Returns null because this display has no touch input.
        /// </summary>
        protected override SimHub.BitmapDisplay.Core.BitmapTouchPoint[] GetTouchPoints()
        {
            return null;
        }
    }
}
