/*
 * Stitches several monitors' captures into one bitmap covering their combined scaled desktop area.
 * One BitmapCaptureTarget per device name is created through the shared factory, and each frame
 * any of them delivers is drawn at its offset from the leftmost and topmost capture, then
 * announced through BitmapCaptureReady. Freeze and Dispose are passed on to every capture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Drawing.Imaging;
using PropertyChanged;

namespace SimHub.ScreenCapture
{
    public class MultiMonitorCaptureTarget : IDisposable, IBitmapCapture
    {
        BitmapAllocator BitmapAllocator { get; } = new BitmapAllocator();

        public MultiMonitorCaptureTarget(List<string> deviceNames, int targetFPS)
        {
            Captures = deviceNames.Select(i => ScreenCaptureFactory.Instance.CreateBitmapCapture(i, targetFPS)).ToList();
            foreach (var capture in Captures)
            {
                capture.BitmapCaptureReady += Capture_BitmapCaptureReady;
            }
        }

        private void Capture_BitmapCaptureReady(object sender, BitmapCaptureReadyEventArgs e)
        {
            // Frames are dropped until every capture has a position and size. Example: scaled
            // rectangles at (0,0) 480x270 and (480,0) 640x360 give a 1120x360 bitmap, with the
            // second frame drawn at x 480.
            if (Captures.All(i => i.ScaledPosition.HasValue && i.ScaledSize.HasValue))
            {
                var totalWidth = Captures.Max(i => i.ScaledPosition.Value.X + i.ScaledSize.Value.Width) - Captures.Min(i => i.ScaledPosition.Value.X);
                var totalHeight = Captures.Max(i => i.ScaledPosition.Value.Y + i.ScaledSize.Value.Height) - Captures.Min(i => i.ScaledPosition.Value.Y);

                var bitmap = this.BitmapAllocator.AllocateBitmap(totalWidth, totalHeight);

                lock (bitmap)
                {
                    using (Graphics gfx = Graphics.FromImage(bitmap))
                    {
                        var minX = Captures.Min(i => i.ScaledPosition.Value.X);
                        var minY = Captures.Min(i => i.ScaledPosition.Value.Y);
                        gfx.DrawImageUnscaled(e.Bitmap, (sender as BitmapCaptureTarget).ScaledPosition.Value.X - minX, (sender as BitmapCaptureTarget).ScaledPosition.Value.Y - minY);
                    };
                }

                BitmapCaptureReady?.Invoke(this, new BitmapCaptureReadyEventArgs(bitmap));
            }
        }

        /// <summary>
        /// Built by ToList in the constructor, so repeated enumeration reuses the same captures.
        /// </summary>
        public IEnumerable<BitmapCaptureTarget> Captures { get; }

        public event EventHandler<BitmapCaptureReadyEventArgs> BitmapCaptureReady;

        public System.Drawing.Bitmap Bitmap => BitmapAllocator.Bitmap;

        public bool Freeze
        {
            // Reports only the first capture's state, which the setter keeps equal across all of
            // them.
            get => Captures?.FirstOrDefault()?.Freeze == true;
            set
            {
                foreach (var capture in Captures)
                {
                    capture.Freeze = value;
                }
            }
        }

        public void Dispose()
        {
            foreach (var capture in Captures)
            {
                capture.Dispose();
            }
            this.BitmapAllocator?.Dispose();
        }

        public void GetBitmapLock(System.Action a)
        {
            BitmapAllocator.GetBitmapLock(a);
        }
    }
}
