//
// ValravoLedController.cs
//
// Device LED control, separated from display streaming.
//

using System;
using System.Drawing;

namespace SimHub.BitmapDisplay.Valravo
{
    /// <summary>
    /// LED controller for Valravo devices.
    /// </summary>
    public sealed class ValravoLedController : IDisposable
    {
        /// <summary>
        /// Null when the device could not be opened or after Dispose.
        /// </summary>
        private ScapDeviceBridge bridge;

        public ValravoLedController(string uid, int timeoutMs = 5000)
        {
            this.Uid = uid;
            // IsInUse is true only when TryOpen returns false because another owner holds the
            // mutex; a failed native open throws out of this constructor.
            this.IsInUse = !ScapDeviceBridge.TryOpen(uid, timeoutMs, out this.bridge);
        }

        public string Uid { get; }

        public bool IsConnected => this.bridge != null && this.bridge.IsConnected;

        public bool IsInUse { get; }

        /// <summary>
        /// Reports 0 when there is no bridge.
        /// </summary>
        public int LedCount => this.bridge?.LedCount ?? 0;

        /// <summary>
        /// Update device LEDs with color list.
        /// </summary>
        public void UpdateLeds(Color[] colors)
        {
            // The bridge is also null when opening failed, so that case throws
            // ObjectDisposedException too.
            if (this.bridge == null)
            {
                throw new ObjectDisposedException(nameof(ValravoLedController));
            }

            // The array is sized to the device's LED count. Extra colors are ignored and missing
            // ones stay 0,0,0; for example, 8 LEDs with 3 colors leaves indices 3 to 7 dark, while
            // the loop fills indices 2 down to 0.
            ScapDeviceLedColor[] rgb = new ScapDeviceLedColor[this.LedCount];
            for (int i = Math.Min(colors?.Length ?? 0, rgb.Length); --i >= 0;)
            {
                rgb[i] = new ScapDeviceLedColor(colors[i].R, colors[i].G, colors[i].B);
            }

            this.bridge.UpdateLeds(rgb);
        }

        /// <summary>
        /// Clear all device LEDs.
        /// </summary>
        public void ClearLeds()
        {
            // Does nothing when the device is disconnected or has no LEDs.
            if (this.bridge != null && this.bridge.IsConnected && this.bridge.LedCount > 0)
            {
                this.bridge.ClearLeds();
            }
        }

        #region IDisposable

        public void Dispose()
        {
            if (this.bridge == null)
            {
                return;
            }

            try
            {
                // The LEDs are cleared before they are released, and the finally block disposes
                // the bridge and frees its mutex even if either call throws.
                if (this.bridge.IsConnected && this.bridge.LedCount > 0)
                {
                    this.bridge.ClearLeds();
                    this.bridge.ReleaseLeds();
                }
            }
            finally
            {
                this.bridge.Dispose();
                this.bridge = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Display info for Valravo devices.
    /// </summary>
    public sealed class ValravoDisplayInfo
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int PixelFormat { get; set; }
        public int LedCount { get; set; }
        public string ManufacturerId { get; set; }
        public string ProductId { get; set; }
        public string ProductName { get; set; }
    }
}
