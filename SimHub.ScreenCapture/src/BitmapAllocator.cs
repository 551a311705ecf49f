/*
 * Keeps one 32-bit ARGB GDI bitmap that is reused across frames and replaced only when the
 * requested size changes. Access is serialized by locking on the bitmap instance itself, which
 * both GetBitmapLock and the reallocation path do.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using SharpDX;
using SharpDX.DXGI;

namespace SimHub.ScreenCapture
{
    internal class BitmapAllocator : IDisposable
    {
        /// <summary>
        /// Runs the action while holding the current bitmap's monitor; if no bitmap has been
        /// allocated yet, the action is skipped.
        /// </summary>
        public void GetBitmapLock(Action a)
        {
            var bitmap = Bitmap;
            if (bitmap == null)
            {
                return;
            }
            lock (bitmap)
            {
                a();
            }
            
        }

        private int previousWidth;
        private int previousHeight;

        public Bitmap Bitmap { get; private set; }

        /// <summary>
        /// Returns the cached bitmap when width and height match the last request: 1920x1080 twice
        /// reuses one instance, while a following 1280x720 request disposes it and creates a new
        /// one.
        /// </summary>
        public Bitmap AllocateBitmap(int captureWidth, int captureHeight)
        {
            if (Bitmap == null || previousWidth != captureWidth || previousHeight != captureHeight)
            {
                previousWidth = captureWidth;
                previousHeight = captureHeight;
                if (Bitmap != null)
                {
                    // Locking the old instance makes the swap wait for any reader still holding it
                    // through GetBitmapLock.
                    lock (Bitmap)
                    {
                        Bitmap?.Dispose();
                        Bitmap = new Bitmap(captureWidth, captureHeight, PixelFormat.Format32bppArgb);

                    }
                }
                else
                {
                    Bitmap = new Bitmap(captureWidth, captureHeight, PixelFormat.Format32bppArgb);
                }
                
                    
            }
            return Bitmap;
        }

        public void Dispose()
        {
            Bitmap?.Dispose();
            Bitmap = null;
        }

        
    }
}
