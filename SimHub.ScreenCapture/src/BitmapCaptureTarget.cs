/*
 * Turns each mapped desktop frame into a GDI bitmap, optionally cropped to a configured area, and
 * raises an event with it. TargetCaptureReady receives the mapped texture and clips the area to
 * the frame. It then gets a bitmap from the allocator, copies the rows into it, corrects 180°
 * rotation and can overlay the mouse pointer. The bitmap is reused across frames, so readers must
 * hold its lock, directly or through GetBitmapLock.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SharpDX;
using SharpDX.DXGI;

namespace SimHub.ScreenCapture
{
    public class BitmapCaptureTarget : CaptureTarget, IBitmapCapture, IDisposable
    {
        /// <summary>
        /// One allocator per target, so each target owns its own reusable bitmap.
        /// </summary>
        internal BitmapAllocator BitmapAllocator { get; } = new BitmapAllocator();

        public Bitmap Bitmap { 
            get 
            {
                return BitmapAllocator.Bitmap;
            }
        }

        /// <summary>
        /// Optional crop area; when it is null the full frame is copied and no pointer is drawn.
        /// </summary>
        public BitmapCaptureTargetArea BitmapCaptureTargetArea { get;  }

        protected BitmapCaptureTargetArea GetEffectiveArea()
        {
            return BitmapCaptureTargetArea?.GetEffectiveArea();
        }

        public BitmapCaptureTarget(MonitorCapture captureSource, int maxFPS, BitmapCaptureTargetArea area = null , bool fullRes = false) :
              base(captureSource, maxFPS )
        {
            FullResolution = fullRes;
            BitmapCaptureTargetArea = area;
        }

        /// <summary>
        /// When frozen and a bitmap exists, frames are refused so the last image stays; before the
        /// first frame the base FPS limit still applies.
        /// </summary>
        public override bool AcceptCapture()
        {
            if (Freeze && Bitmap != null) return false;
            return base.AcceptCapture();
        }

        /// <summary>
        /// The base unregisters from the capture source first, then the bitmap and the cursor
        /// wrapper are released.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            BitmapAllocator?.Dispose();
            cursor?.Dispose();
            cursor = null;
        }

        public void GetBitmapLock(Action a)
        {
            BitmapAllocator.GetBitmapLock(a);
        }

        public event EventHandler<BitmapCaptureReadyEventArgs> BitmapCaptureReady;

        /// <summary>
        /// Cached cursor wrapper, paired with the handle it was created from.
        /// </summary>
        Cursor cursor = null;
        private IntPtr lastCursor = IntPtr.Zero;

        /// <summary>
        /// Called when target is ready to capture a frame
        /// </summary>
        internal override void TargetCaptureReady(DataBox mapSource, OutputDescription description, Int32 captureWidth, Int32 captureHeight )
        {

            int w = captureWidth;
            int h = captureHeight;

            var effectiveArea = GetEffectiveArea();
            if (effectiveArea != null)
            {
                w = effectiveArea.Rectangle.Width;
                h = effectiveArea.Rectangle.Height;
            }

            // Clipping to the frame keeps the copy inside the texture: a 400x300 area at
            // (1800,900) on a 1920x1080 frame becomes 120x180 at the same origin.
            Rectangle rect = new Rectangle(0, 0, captureWidth, captureHeight);
            if (effectiveArea != null)
            {
                rect.Intersect(effectiveArea.Rectangle);
                w = rect.Width;
                h = rect.Height;
            }

            // An area lying fully off the frame, or a zero-sized area, gives an empty rectangle;
            // the frame is then dropped without allocating a bitmap or raising the event.
            if (rect.Width == 0 || rect.Height == 0)
            {
                return;
            }
            
            // The allocator reuses the previous bitmap unless the clipped size changed.
            var bitmap = BitmapAllocator.AllocateBitmap(w, h);

            lock (bitmap)
            {
                // Locks the whole bitmap for writing; its Stride is advanced separately from the
                // texture's RowPitch.
                var retVal = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly,
                    bitmap.PixelFormat);
                // The source offset assumes four bytes per pixel: a crop origin of (100,50) with
                // RowPitch 7680 starts 100*4 + 7680*50 = 384400 bytes into the mapped data.
                try
                {
                    // Copy pixels from screen capture Texture to gdi bitmap
                    IntPtr sourcePtr = IntPtr.Add(mapSource.DataPointer, rect.Left * 4 + mapSource.RowPitch * rect.Top);

                    IntPtr destPtr = retVal.Scan0;
                    // Copies row by row because RowPitch and Stride can both exceed the row width;
                    // each row copies only rect.Width*4 bytes.
                    for (int y = 0; y < h; y++)
                    {
                        // Copy a single line
                        Utilities.CopyMemory(destPtr, sourcePtr, rect.Width * 4);

                        // Advance pointers
                        sourcePtr = IntPtr.Add(sourcePtr, mapSource.RowPitch);
                        destPtr = IntPtr.Add(destPtr, retVal.Stride);
                    }
                }
                finally
                {
                    // Unlocking in finally leaves the bitmap usable even if a row copy throws.
                    bitmap.UnlockBits(retVal);
                }

                
                // Rotate Bitmap if neccessary.
                switch (description.Rotation)
                {
                    case DisplayModeRotation.Rotate90:
                        break;
                    case DisplayModeRotation.Rotate270:
                        break;
                    case DisplayModeRotation.Unspecified:
                        break;
                    case DisplayModeRotation.Identity:
                        break;
                    case DisplayModeRotation.Rotate180:
                        // 180° is corrected in place, and the bitmap keeps its size.
                        bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                }

                // draw mouse pointer if there is one
                if (effectiveArea?.RenderCursor == true && FullResolution)
                {
                    // The pointer is drawn only for full-resolution targets whose area requests
                    // it; a target without an area never draws it.
                    using (var graphic = Graphics.FromImage(bitmap))
                    {
                        var current = GetcursorInfo();
                        // A zero handle means there is no cursor image to draw.
                        if (current.hCursor != IntPtr.Zero)
                        {
                            try
                            {
                                // The wrapper is rebuilt only when the system cursor handle
                                // changes, for example from the arrow to the I-beam; the old
                                // wrapper is disposed first.
                                if (cursor is null || lastCursor != current.hCursor)
                                {
                                    cursor?.Dispose();
                                    cursor = new Cursor(current.hCursor);
                                }

                                lastCursor = current.hCursor;

                                // Screen position minus the monitor's desktop origin and the crop
                                // origin, e.g. pointer at (500,300) on a monitor at (0,0) with crop
                                // at (400,200) is drawn at (100,100).
                                var pos = new Rectangle(current.ptScreenPos.x - description.DesktopBounds.Left - rect.Left,
                                       current.ptScreenPos.y - description.DesktopBounds.Top - rect.Top,
                                       cursor.Size.Width, cursor.Size.Height);

                                // Errors from creating or drawing the cursor are swallowed, so the
                                // frame is still delivered without the pointer.
                                cursor.Draw(graphic, pos);
                            }
                            // ReSharper disable once EmptyGeneralCatchClause
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                
            }

                if (bitmap !=null)
            {
                // Handlers get the shared bitmap after its lock is released, so a reader needs
                // GetBitmapLock to avoid overlapping with the next frame's write.
                BitmapCaptureReady?.Invoke(this, new BitmapCaptureReadyEventArgs(bitmap));
            }
        }

        /// <summary>
        /// Sets cbSize to the marshaled struct size, which GetCursorInfo requires, then returns the
        /// filled structure.
        /// </summary>
        private static NativeMethodsMouse.CURSORINFO GetcursorInfo()
        {
            NativeMethodsMouse.CURSORINFO result = new NativeMethodsMouse.CURSORINFO();
            result.cbSize = Marshal.SizeOf(typeof(NativeMethodsMouse.CURSORINFO));
            NativeMethodsMouse.GetCursorInfo(out result);
            return result;
        }
    }


}
