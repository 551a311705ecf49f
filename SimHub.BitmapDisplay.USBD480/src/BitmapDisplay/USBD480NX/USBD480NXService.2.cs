/*
 * Drives a USBD480 NX display through WrapperNX native calls. The opened device handle is kept in
 * CurrentDisplayInfo, and each device call copies it and passes it by ref. The display counts as
 * open only while that field holds a value; CloseDisplay resets it to null. Frames are read from
 * the shared memory named in each DrawRequest. Touch is polled and turned into press and release
 * events, and LED colours are cached so the device is updated only when a byte changes.
 */
namespace SimHub.BitmapDisplay.USBD480NX
{
    using System;
    using System.Drawing;
    using SimHub.BitmapDisplay.Core;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
    using static SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.WrapperNX;
    using TaltaZa.Extensions;

    public class USBD480NXService : BitmapDisplayServiceBase
    {
        /// <summary>
        /// Null while no display is open. Methods that read .Value then throw
        /// InvalidOperationException, so the display must be open before they are called.
        /// </summary>
        DisplayInfoNX? CurrentDisplayInfo = null;
        private bool touchAllowed;
        /// <summary>
        /// Records whether the last poll saw a press, so that a release is reported only once.
        /// </summary>
        private bool wasPressed;

        public bool NoPicture() => true;
        /// <summary>
        /// Zero-filled frame that ClearScreen sends in place of a picture.
        /// </summary>
        private byte[] blackscreen = new byte[2560000];
        private MMFHelper MMFHelper = new MMFHelper();

        public LEDInfo CurrentLedsInfo { get; private set; }

        int lastDisplayNumber { get; set; }

        public bool ClearScreen()
        {
            var displayInfo = CurrentDisplayInfo.Value;
            Check(
                WrapperNX.USBD480NX_DrawFullScreenBGRA32(ref displayInfo, blackscreen)
                );
            return true;
        }

        public bool IsOpen() => CurrentDisplayInfo.HasValue;

        public bool CloseDisplay()
        {
            try
            {
                // The mutex is released before touch mode is switched off. Any exception is logged
                // and swallowed, and the finally block leaves the service closed whatever happens.
                MutexHelper.ReleaseMutex();
                if (CurrentDisplayInfo.HasValue)
                {
                    var displayInfo = CurrentDisplayInfo.Value;
                    WrapperNX.USBD480NX_SetTouchMode(ref displayInfo, 0u);
                    CurrentDisplayInfo = null;
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
            }
            finally
            {
                CurrentDisplayInfo = null;
            }

            return true;
        }



        public unsafe bool Draw(DrawRequest drawRequest)
        {
            // Pixels come straight from the memory-mapped file that the request names.
            byte* sharedMem = MMFHelper.GetPointer(drawRequest.MMFName);

            var displayInfo = CurrentDisplayInfo.Value;
            try
            {
                Check(
                    WrapperNX.USBD480NX_DrawFullScreenBGRA32(ref displayInfo, ((IntPtr)sharedMem))
                    );
            }
            catch
            {
                // A failed draw is retried once after 100 ms. If the retry also throws, the
                // exception reaches the caller.
                System.Threading.Thread.Sleep(100);
                Check(
                    WrapperNX.USBD480NX_DrawFullScreenBGRA32(ref displayInfo, ((IntPtr)sharedMem))
                    );
            }
            return true;
        }

        public bool PollTouch()
        {
            try
            {
                if (this.touchAllowed)
                {
                    var displayInfo = CurrentDisplayInfo.Value;
                    TouchReport touchReport = default;
                    WrapperNX.USBD480NX_GetTouchReport(ref displayInfo, ref touchReport);
                    // A touch counts only when the pen is down and pressure is above 4. For
                    // example, pressure 5 raises the point on every poll while held; pressure 3
                    // after a press raises null once and clears wasPressed.
                    if (touchReport.Pen == (byte)USBD480NX_TOUCH_PEN.PEN_DOWN &&
                        touchReport.Pressure > 4)
                    {
                        this.wasPressed = true;
                        this.RaiseTouchChanged(new Point((int)touchReport.X, (int)touchReport.Y));
                    }
                    else if (this.wasPressed)
                    {
                        this.wasPressed = false;
                        this.RaiseTouchChanged(null);
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown unchanged.
                Logging.Current.Info("Touch thread unexpextectedly exited " + ex.ToString());
                throw;
            }

            return true;
        }


        private byte[] ledsBuffer = new byte[0];
        public bool SendLeds(Color[] colors)
        {
            var bufferSize = this.CurrentLedsInfo.BufferSize;
            // The cache is reallocated, zero-filled, whenever the device's LED buffer size
            // changes.
            if (this.ledsBuffer.Length != bufferSize)
            {
                this.ledsBuffer = new byte[bufferSize];
            }

            // Each LED takes three bytes in R, G, B order, so a size of 30 gives 10 LEDs. Colours
            // missing from the array fall back to black.
            var ledCount = (int)this.CurrentLedsInfo.BufferSize / 3;
            var displayInfo = CurrentDisplayInfo.Value;
            // Becomes true if any byte differs from the cache; the LEDs are sent only then.
            bool sameCount = false;
            for (int i = 0; i < ledCount; i++)
            {
                var newColor = colors.ItemAtIndexOrDefault(i, Color.Black);
                int ledBufferIndex = i * 3;
                sameCount |= this.SetBuffer(ledBufferIndex, newColor.R);
                sameCount |= this.SetBuffer(ledBufferIndex + 1, newColor.G);
                sameCount |= this.SetBuffer(ledBufferIndex + 2, newColor.B);
            }

            if (sameCount)
            {
                Check(WrapperNX.USBD480NX_UpdateLEDs(ref displayInfo, this.ledsBuffer, 255));
            }


            return true;
        }

        /// <summary>
        /// Writes one byte into the cache and reports whether it changed. An index past the end is
        /// ignored and reports false.
        /// </summary>
        bool SetBuffer(int index, byte value)
        {
            if (this.ledsBuffer.Length > index)
            {
                var oldValue = this.ledsBuffer[index];
                if (oldValue != value)
                {
                    this.ledsBuffer[index] = value;
                    return true;
                }
            }

            return false;
        }

        public USBD480NXService() : base()
        {
        }

        public bool SetBrightness(int brightness)
        {
            var displayInfo = CurrentDisplayInfo.Value;
            // The int brightness is cast to uint for the native call.
            Check(WrapperNX.USBD480NX_SetBrightness(ref displayInfo, (uint)brightness));
            return true;
        }
    }
}
