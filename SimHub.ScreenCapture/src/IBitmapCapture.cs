/*
 * Common contract for bitmap captures: the latest bitmap, a freeze switch, a frame-ready event and
 * locked access to the bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using SharpDX.DXGI;
using PropertyChanged;

namespace SimHub.ScreenCapture
{
    public interface IBitmapCapture : IDisposable
    {
        Bitmap Bitmap { get; }
        bool Freeze { get; set; }
        event EventHandler<BitmapCaptureReadyEventArgs> BitmapCaptureReady;
        void GetBitmapLock(Action a);
    }

}
