/*
 * Drives a Valravo LCD through the native device bridge for the bitmap display host.
 * ConnectToScreen enumerates devices, filters them by the connection parameters and opens one. It
 * stores the device, a black frame buffer and the LED flag in fields that Draw, ClearScreen,
 * SendLeds and CloseDisplay share. Draw and SendLeds throw unless a device is open, while
 * ClearScreen returns success without one. CloseDisplay resets those fields and disposes the
 * shared-memory helper, and ConnectToScreen calls it first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Core;
using static SimHub.Logging;

namespace SimHub.BitmapDisplay.Valravo
{
    public class ValravoLCDService : BitmapDisplayServiceBase, IBitmapDisplayService, IRemoteProcessService, IRemoteLoggingService
    {
        private const int EnumerationTimeoutMs = 500;
        private const int OpenTimeoutMs = 2000;
        private readonly MMFHelper mmfHelper = new MMFHelper();
        private ScapDeviceBridge device;
        private ushort[] blackFrame;
        private bool ledsEnabled;

        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            // Releases any previous device first. This also resets ledsEnabled, so the LED
            // parameter must be read after this call.
            CloseDisplay();

            ConnectionResult result = new ConnectionResult();
            string manufacturerId = GetStringParameter(request, "Valravo.ManufacturerId");
            string productId = GetStringParameter(request, "Valravo.ProductId");
            ledsEnabled = GetBoolParameter(request, "Valravo.EnableLeds");

            // Without an available tuner the result is returned without setting Connected, and
            // only the Error status is logged.
            ValravoDeviceEnumerationResult enumeration = ScapDeviceBridge.Enumerate(EnumerationTimeoutMs);
            if (!enumeration.IsTunerAvailable)
            {
                if (enumeration.TunerStatus == ValravoTunerStatus.Error)
                {
                    Logging.Current.Debug("Valravo device enumeration failed: " + enumeration.ErrorMessage);
                }

                return result;
            }

            // Keeps devices that have a screen and pass both filters. A blank filter value matches
            // any ID.
            List<ValravoDeviceInfo> candidates = enumeration.Devices
                .Where((item) => item.HasScreen)
                .Where((item) => Matches(item.ManufacturerId, manufacturerId))
                .Where((item) => Matches(item.ProductId, productId))
                .ToList();
            // Every candidate is reported, even when none ends up selected.
            result.DiscoveredIds.AddRange(candidates.Select((item) => item.Uid));

            // A blank requested screen ID takes the first candidate. Otherwise the UID must match
            // ignoring case, so an ID outside the filtered list selects nothing.
            ValravoDeviceInfo selected = string.IsNullOrWhiteSpace(request.screenId)
                ? candidates.FirstOrDefault()
                : candidates.FirstOrDefault((item) => string.Equals(item.Uid, request.screenId, StringComparison.OrdinalIgnoreCase));
            if (selected == null)
            {
                Log("No matching Valravo screen found");
                return result;
            }

            // Any format other than RGB565 throws instead of returning an unconnected result; the
            // black frame below holds 16-bit pixels.
            if (selected.PixelFormat != ScapPixelFormat.Rgb565)
            {
                throw new NotSupportedException("Unsupported Valravo pixel format: " + selected.PixelFormat);
            }

            Log("Connecting to Valravo screen " + selected.Uid);
            // A false result from TryOpen is logged as the screen being in use and leaves
            // Connected unset.
            if (!ScapDeviceBridge.TryOpen(selected.Uid, OpenTimeoutMs, ledsEnabled, out device))
            {
                Logging.Current.Debug("Valravo screen " + selected.Uid + " is already in use");
                return result;
            }

            device.OpenStream();
            // Zero-filled, one 16-bit entry per pixel: 480 x 272 gives 130,560 entries, and
            // all-zero RGB565 is black.
            blackFrame = new ushort[device.ScreenWidth * device.ScreenHeight];

            ValravoDisplayInfo extraInfos = new ValravoDisplayInfo
            {
                Width = device.ScreenWidth,
                Height = device.ScreenHeight,
                PixelFormat = (int)device.PixelFormat,
                LedCount = ledsEnabled ? device.LedCount : 0,
                ManufacturerId = selected.ManufacturerId,
                ProductId = selected.ProductId,
                ProductName = selected.ProductName
            };

            result.Connected = true;
            result.DisplayId = selected.Uid;
            result.DisplayWidth = extraInfos.Width;
            result.DisplayHeight = extraInfos.Height;
            result.ModelName = string.IsNullOrWhiteSpace(selected.ProductName) ? "Valravo display" : selected.ProductName;
            result.AvailableLedCount = extraInfos.LedCount;
            result.ExtraInfos = JsonConvert.SerializeObject(extraInfos);
            return result;
        }

        public unsafe bool Draw(DrawRequest drawRequest)
        {
            EnsureOpen();
            // The host's frame lives in the named memory-mapped file, and its pointer is passed to
            // the device as a BGRA32 frame, flipped when requested.
            byte* pointer = mmfHelper.GetPointer(drawRequest.MMFName);
            // A Dropped frame still counts as success; only Failed throws.
            if (device.StreamFrameBgra32((IntPtr)pointer, drawRequest.FlipDisplay) == ScapFrameResult.Failed)
            {
                throw new InvalidOperationException("Valravo frame streaming failed");
            }

            return true;
        }

        public unsafe bool ClearScreen()
        {
            // With no device open this reports success rather than throwing like Draw.
            if (!IsOpen())
            {
                return true;
            }

            // Pins the black buffer so its address stays fixed while the device reads it.
            fixed (ushort* pixelPointer = blackFrame)
            {
                return device.StreamFrame((IntPtr)pixelPointer) != ScapFrameResult.Failed;
            }
        }

        public bool NoPicture()
        {
            return ClearScreen();
        }

        public bool SendLeds(Color[] colors)
        {
            EnsureOpen();
            // Devices without LEDs, or with LEDs disabled at connect time, accept the call and do
            // nothing.
            if (device.LedCount <= 0)
            {
                return true;
            }
            if (!ledsEnabled)
            {
                return true;
            }

            // The array always has the device's LED count. With 8 LEDs and 5 colors, the first 5
            // are copied and the last 3 keep the default struct value. Extra colors are ignored,
            // and null colors send all defaults.
            ScapDeviceLedColor[] api = new ScapDeviceLedColor[device.LedCount];
            int count = Math.Min(colors == null ? 0 : colors.Length, api.Length);
            for (int index = 0; index < count; index++)
            {
                api[index] = new ScapDeviceLedColor(colors[index].R, colors[index].G, colors[index].B);
            }

            device.UpdateLeds(api);
            return true;
        }

        public bool SetBrightness(int brightness)
        {
            return true;
        }

        public bool PollTouch()
        {
            return false;
        }

        public bool IsOpen()
        {
            return device != null && device.IsConnected;
        }

        public bool CloseDisplay()
        {
            // The finally block resets the fields and disposes the shared-memory helper even if
            // stopping or disposing the device throws.
            try
            {
                if (device != null)
                {
                    device.StopStream();
                    // LEDs are cleared and released only if this connection enabled them and the
                    // device has any.
                    if (ledsEnabled && device.LedCount > 0)
                    {
                        device.ClearLeds();
                        device.ReleaseLeds();
                    }
                    device.Dispose();
                }
            }
            finally
            {
                device = null;
                blackFrame = null;
                ledsEnabled = false;
                mmfHelper.Dispose();
            }

            return true;
        }

        private void EnsureOpen()
        {
            if (!IsOpen())
            {
                throw new InvalidOperationException("No Valravo screen is connected");
            }
        }

        private static bool Matches(string actual, string expected)
        {
            // A null or blank expected value matches everything; otherwise the comparison ignores
            // case.
            return string.IsNullOrWhiteSpace(expected) || string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetStringParameter(ConnectRequest request, string name)
        {
            object value;
            // A null request, a missing parameter table or an absent name each yield null.
            if (request?.ExtraParamameters != null && request.ExtraParamameters.TryGetValue(name, out value))
            {
                return value?.ToString();
            }

            return null;
        }

        private static bool GetBoolParameter(ConnectRequest request, string name)
        {
            bool parsed;
            // Missing or unparseable values count as false.
            return bool.TryParse(GetStringParameter(request, name), out parsed) && parsed;
        }
    }
}
