/*
 * Wraps a screen-capture source, for one monitor or several, and publishes its frames through one
 * shared CaptureState. Each ready event stores the new bitmap in CaptureState and sets its
 * Refreshed flag, and GetLatestFrame hands back that same CaptureState instance rather than a
 * snapshot. RefreshPreview copies the source's current bitmap into a WPF WriteableBitmap kept on
 * CaptureState, reusing it while the frame size stays the same. Dispose marks the engine disposed
 * and disposes the capture source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using GameReaderCommon;
using SharpDX.Mathematics.Interop;
using SimHub.ScreenCapture;
using TaltaZa.MonitorExtendedInfos;
using Resolution = System.Drawing.Size;
using Rectangle = System.Drawing.Rectangle;
using CommonMonitor = TaltaZa.MonitorExtendedInfos.Monitor;
using TaltaZa;

namespace SimHub.Plugins.SimuLight.Core
{
    public class CaptureEngine : IDisposable
    {
        public CaptureState CaptureState { get; } = new CaptureState();

        public CaptureEngine(CommonMonitor targetMonitor)
        {
            // Both constructors attach the same ready handler, so single- and multi-monitor
            // engines fill CaptureState the same way.
            Capture = ScreenCaptureFactory.Instance.CreateBitmapCapture(targetMonitor.DeviceName, 30);
            Capture.BitmapCaptureReady += Capture_BitmapCaptureReady;
        }

        public CaptureEngine(ICollection<CommonMonitor> attachedMonitors)
        {
            Capture = new MultiMonitorCaptureTarget(attachedMonitors.Select(i => i.DeviceName).ToList(), 30);
            Capture.BitmapCaptureReady += Capture_BitmapCaptureReady;
        }

        private void Capture_BitmapCaptureReady(object sender, BitmapCaptureReadyEventArgs e)
        {
            // Only the bitmap reference is stored here; no pixels are copied until a preview
            // refresh.
            CaptureState.Capture = e.Bitmap;
            CaptureState.Refreshed = true;
        }

        public CaptureState GetLatestFrame()
        {
            return CaptureState;
        }

        public void GetLock(Action a)
        {
            Capture.GetBitmapLock(a);
        }

        public void RefreshPreview()
        {
            // Read once into a local so the null check, the lock and the copy all use the same
            // bitmap instance even if the capture source swaps it.
            Bitmap bitmap = Capture.Bitmap;
            if (bitmap == null)
            {
                return;
            }
            lock (bitmap)
            {
                RefreshPreviewCore(bitmap);
            }
        }

        private void RefreshPreviewCore(Bitmap bitmap)
        {
            if (CaptureState.Capture == null)
            {
                return;
            }
            // Reallocated only when missing or when the frame size changes; a new instance raises
            // PropertyChanged for Preview, so bound views pick it up.
            if (CaptureState.Preview == null ||
                CaptureState.Preview.PixelWidth != bitmap.Width ||
                CaptureState.Preview.PixelHeight != bitmap.Height)
            {
                CaptureState.Preview = new WriteableBitmap(bitmap.Width, bitmap.Height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null);
            }
            var wbmp = CaptureState.Preview;
            System.Drawing.Imaging.BitmapData bmpData = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                wbmp.Lock();
                // Copies BackBufferStride × height bytes in one block, which lines up with the
                // source only when both buffers use the same row stride, for example 7680 bytes
                // for a 1920-wide 32-bit row.
                CopyMemory(wbmp.BackBuffer, bmpData.Scan0, wbmp.BackBufferStride * bitmap.Height);
                wbmp.AddDirtyRect(
                    new System.Windows.Int32Rect(0, 0, bitmap.Width, bitmap.Height));
                wbmp.Unlock();
            }
            finally
            {
                // Runs even if the copy throws, so the GDI+ lock on the bitmap is always released.
                bitmap.UnlockBits(bmpData);
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr source, int Length);

        public bool IsDisposed { get; private set; }

        public IBitmapCapture Capture { get; }

        public bool FreezeCapture
        {
            set
            {
                Capture.Freeze = value;
            }
        }

        private ICollection<CommonMonitor> attachedMonitors;

        public void Dispose()
        {
            IsDisposed = true;
            Capture.Dispose();
        }
    }
}
