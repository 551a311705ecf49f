/*
 * Mirrors frames from a BitmapDisplayBase into a WPF bitmap and reports the pixel value under the
 * cursor. The constructor subscribes to either the CEF primary event or the rendered-frame event,
 * and Dispose removes that same handler. Source_FrameAvailable checks and copies each frame, then
 * posts DisplayFrame to the dispatcher; the updatePending flag allows only one post to be
 * outstanding at a time. DisplayFrame writes the copy into RenderedFrame and keeps it for
 * UpdateCursor, which decodes one BGRA pixel into Status.
 */
using System;
using System.Buffers;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.UI
{
    internal sealed class RenderedBufferDebugViewModel : IDisposable, INotifyPropertyChanged
    {
        private readonly BitmapDisplayBase source;
        private readonly RenderedBufferDebugSource debugSource;
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// The last frame copy written to RenderedFrame, read by UpdateCursor; it is null until the
        /// first frame is shown.
        /// </summary>
        private byte[] displayedFrame;
        private int displayedWidth;
        private int displayedHeight;
        /// <summary>
        /// Holds 0 or 1. It is set when a frame is posted and cleared by DisplayFrame, so frames
        /// that arrive in between are dropped rather than queued.
        /// </summary>
        private int updatePending;
        /// <summary>
        /// Holds 0 or 1. Dispose sets it once, and both frame handlers check it before doing any
        /// work.
        /// </summary>
        private int disposed;
        private long frameNumber;
        private WriteableBitmap renderedFrame;
        private string status = "Waiting for a rendered frame...";

        public RenderedBufferDebugViewModel(BitmapDisplayBase source, RenderedBufferDebugSource debugSource, Dispatcher dispatcher)
        {
            this.source = source ?? throw new ArgumentNullException(nameof(source));
            this.debugSource = debugSource;
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

            if (debugSource == RenderedBufferDebugSource.CefPrimary)
                source.CefPrimaryFrameAvailable += Source_FrameAvailable;
            else
                source.RenderedFrameAvailable += Source_FrameAvailable;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public WriteableBitmap RenderedFrame
        {
            get => renderedFrame;
            private set
            {
                // Notifies only on a real change. Equals here compares bitmap references.
                if (Equals(renderedFrame, value)) return;
                renderedFrame = value;
                OnPropertyChanged();
            }
        }

        public string Status
        {
            get => status;
            private set
            {
                if (string.Equals(status, value, StringComparison.Ordinal)) return;
                status = value;
                OnPropertyChanged();
            }
        }

        public string WindowTitle => debugSource == RenderedBufferDebugSource.CefPrimary
            ? "CEF primary buffer (before composition)"
            : "Rendered display buffer (pre-device conversion)";

        public void Dispose()
        {
            // Exchange makes repeat Dispose calls return early, so the handler is removed only
            // once.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;

            if (debugSource == RenderedBufferDebugSource.CefPrimary)
                source.CefPrimaryFrameAvailable -= Source_FrameAvailable;
            else
                source.RenderedFrameAvailable -= Source_FrameAvailable;
        }

        public void UpdateCursor(Point point)
        {
            if (displayedFrame == null)
                return;

            int x = (int)point.X;
            int y = (int)point.Y;

            if (x < 0 || y < 0 || x >= displayedWidth || y >= displayedHeight)
                return;

            // Each row is displayedWidth * 4 bytes. With width 800, pixel (10, 2) starts at (2 *
            // 800 + 10) * 4 = 6440 and holds blue, green, red and alpha in that order.
            int offset = ((y * displayedWidth) + x) * 4;
            byte blue = displayedFrame[offset];
            byte green = displayedFrame[offset + 1];
            byte red = displayedFrame[offset + 2];
            byte alpha = displayedFrame[offset + 3];

            Status =
                $"Frame {frameNumber} — {displayedWidth} x {displayedHeight} — x={x}, y={y} — " +
                $"BGRA=({blue}, {green}, {red}, {alpha}) — RGB=#{red:X2}{green:X2}{blue:X2}";
        }

        private void Source_FrameAvailable(object sender, RenderedFrameEventArgs e)
        {
            if (Volatile.Read(ref disposed) != 0 || e.Width <= 0 || e.Height <= 0)
                return;

            // Computed as a long so that huge sizes cannot wrap. For example, 50000 x 50000 x 4 is
            // 10,000,000,000, which is above int.MaxValue, so the frame is skipped.
            long frameBytes = (long)e.Width * e.Height * 4;

            if (frameBytes > int.MaxValue || e.Buffer.Length < frameBytes)
                return;

            // Only the caller that changes updatePending from 0 to 1 continues. Every other frame
            // is dropped until DisplayFrame resets the flag.
            if (Interlocked.CompareExchange(ref updatePending, 1, 0) != 0)
                return;

            // The copy is taken before posting, so what DisplayFrame shows does not depend on
            // e.Buffer after this handler returns.
            byte[] copy = new byte[(int)frameBytes];
            Buffer.BlockCopy(e.Buffer, 0, copy, 0, copy.Length);

            try
            {
                dispatcher.BeginInvoke(
                    new Action(() => DisplayFrame(copy, e.Width, e.Height)),
                    DispatcherPriority.Render);
            }
            catch
            {
                // If posting fails, the flag is cleared here, since DisplayFrame will never run to
                // clear it.
                Interlocked.Exchange(ref updatePending, 0);
            }
        }

        private void DisplayFrame(byte[] frame, int width, int height)
        {
            try
            {
                if (Volatile.Read(ref disposed) != 0)
                    return;

                // The bitmap is recreated only when the size changes; otherwise its pixels are
                // overwritten in place.
                if (RenderedFrame == null ||
                    RenderedFrame.PixelWidth != width ||
                    RenderedFrame.PixelHeight != height)
                {
                    // CEF primary frames use premultiplied BGRA. Other frames use Bgr32, whose
                    // fourth byte is not shown as transparency.
                    var pixelFormat = debugSource == RenderedBufferDebugSource.CefPrimary
                        ? PixelFormats.Pbgra32
                        : PixelFormats.Bgr32;

                    RenderedFrame = new WriteableBitmap(width, height, 96d, 96d, pixelFormat, null);
                }

                RenderedFrame.WritePixels(new Int32Rect(0, 0, width, height), frame, width * 4, 0);

                displayedFrame = frame;
                displayedWidth = width;
                displayedHeight = height;

                // frameNumber counts displayed frames only, not frames dropped in
                // Source_FrameAvailable.
                Status = $"Frame {Interlocked.Increment(ref frameNumber)} — {width} x {height} — 1:1";
            }
            finally
            {
                // Runs even after an early return or an exception, so the next frame can still be
                // posted.
                Interlocked.Exchange(ref updatePending, 0);
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
