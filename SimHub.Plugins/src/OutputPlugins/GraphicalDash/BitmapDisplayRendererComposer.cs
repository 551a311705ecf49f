/*
 * Splits a display's render area into one or two panes, each drawn by its own
 * BitmapDisplayRenderer, and merges their BGRA frames into one buffer through a Skia surface that
 * draws straight into that pinned buffer. RecomputeLayout runs on construction and after every
 * size, split or offset change. It turns the margins and split settings into pane rectangles,
 * creates, resizes or disposes the child renderers, and chooses between pass-through and composed
 * mode. BrowserBitmap then either returns the primary frame unchanged or draws both panes shifted
 * by the offsets, plus a divider. Touch input goes the other way: it is shifted back, hit-tested
 * against the pane rectangles and made pane-local. Layout changes and frame reads share
 * lockObject, and for a short grace period after each layout change the display stays dirty and
 * the last frame is served.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using SimHub.BitmapDisplay.Core;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SkiaSharp;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Composer that splits the render area into primary / secondary regions and
    /// delegates to two <see cref="BitmapDisplayRenderer"/> instances. When the
    /// split is disabled (SplitSize <= 0 or SplitOrientation == None) it exposes
    /// identical behaviour to the original single renderer.
    /// </summary>
    public class BitmapDisplayRendererComposer : IBitmapDisplayRenderer
    {
        /// <summary>
        /// Set by the constructor's RecomputeLayout and never cleared there; it covers the whole
        /// area in single-pane mode and only _primaryRect in split mode.
        /// </summary>
        private IBitmapDisplayRenderer _primary;
        /// <summary>
        /// Non-null only while the layout yields a secondary rectangle with positive width and
        /// height.
        /// </summary>
        private IBitmapDisplayRenderer _secondary;
        /// <summary>
        /// Guards the layout fields, the child renderer references and the composite buffer between
        /// layout changes and BrowserBitmap.
        /// </summary>
        private object lockObject = new object();
        private int _renderWidth;
        private int _renderHeight;

        /// <summary>
        /// Pane rectangles in render-area coordinates, already moved by the screen margin but not
        /// by the left/right or top/bottom shift.
        /// </summary>
        private Rectangle _primaryRect;
        private Rectangle _secondaryRect;

        /// <summary>
        /// True when both panes exist; BrowserBitmap then composites instead of passing the primary
        /// frame through.
        /// </summary>
        private bool _composedMode;

        private const int BytesPerPixel = 4;
        /// <summary>
        /// Holds _renderWidth * _renderHeight * 4 bytes; the Skia surface writes into it by
        /// address, so it is only replaced after the surface is released (see EnsureBuffer).
        /// </summary>
        private byte[] _compositeBuffer;
        /// <summary>
        /// Size the buffer was allocated for, compared with the current render size to detect that
        /// a new buffer is needed.
        /// </summary>
        private int _lastBufferWidth;
        private int _lastBufferHeight;

        private SKSurface _surface;
        private SKCanvas _canvas;
        private SKImageInfo _imageInfo;
        /// <summary>
        /// Set only after SKSurface.Create succeeds and cleared by ReleaseSkiaSurface, so the next
        /// composite rebuilds the surface.
        /// </summary>
        private bool _skiaInitialized;
        /// <summary>
        /// Pins _compositeBuffer so the GC cannot move it while the surface holds its address.
        /// </summary>
        private GCHandle _compositeBufferHandle;

        public BitmapDisplayBase Source { get; }
        public SplitOrientation SplitOrientation { get; private set; }
        public int SplitSize { get; private set; }

        public Color SplitLineColor { get; private set; } = Color.Transparent;

        /// <summary>
        /// Marks everything dirty only when the colour actually changes, so repeating the same
        /// colour forces no redraw.
        /// </summary>
        public void SetSplitLineColor(Color color)
        {
            if (SplitLineColor != color)
            {
                SplitLineColor = color;
                lock (lockObject)
                {
                    MarkDirty();
                }
            }
        }
        /// <summary>
        /// Divider stroke width in pixels; setting it does not mark the display dirty.
        /// </summary>
        public int SplitLineThickness { get; set; } = 2;


        public IScreenOffsetsSettings OffsetSettings { get; private set; }

        private bool isDirty;
        /// <summary>
        /// Window after a layout change during which BrowserIsDirty keeps reporting dirty and
        /// BrowserBitmap may serve _lastValidComposite.
        /// </summary>
        private readonly TimeSpan _resizeGracePeriod = TimeSpan.FromMilliseconds(250);
        private DateTime _lastLayoutChangeTime = DateTime.MinValue;
        /// <summary>
        /// Reference to the last returned frame; in composed mode it is the composite buffer array
        /// itself, so it shows whatever is drawn there later.
        /// </summary>
        private byte[] _lastValidComposite;

        public BitmapDisplayRendererComposer(
            BitmapDisplayBase source,
            int renderWidth,
            int renderHeight,
            SplitOrientation split,
            int splitSize,
            IScreenOffsetsSettings screenOffsetsSettings)
        {
            // Sizes are clamped to at least 1, and a negative split size becomes 0, which disables
            // the split.
            _renderWidth = Math.Max(1, renderWidth);
            _renderHeight = Math.Max(1, renderHeight);
            Source = source;
            SplitOrientation = split;
            SplitSize = Math.Max(0, splitSize);
            OffsetSettings = screenOffsetsSettings ?? new ScreenOffsetsSettings();

            // Must run here because many members call _primary without a null check.
            RecomputeLayout();
        }

        public void Dispose()
        {
            // Surface and pin are released before the buffer reference is dropped.
            _primary?.Dispose();
            _secondary?.Dispose();
            ReleaseSkiaSurface();
            _compositeBuffer = null;
        }

        /// <summary>
        /// A missing secondary counts as ready; a missing or unready primary does not.
        /// </summary>
        public bool BrowserReady()
        {
            if (_primary?.BrowserReady() != true)
            {
                return false;
            }
            return _secondary?.BrowserReady() ?? true;
        }

        public bool RenderReady()
        {
            if (_primary?.RenderReady() != true)
            {
                return false;
            }
            return _secondary?.RenderReady() ?? true;
        }

        /// <summary>
        /// Reading clears the composer's own flag, so each MarkDirty is reported once. Within the
        /// grace period the result is always true: after a layout change at time t, a call at t+100
        /// ms returns true, and one at t+300 ms returns true only if something is still dirty.
        /// </summary>
        public bool BrowserIsDirty()
        {
            var dirty =
                ((_primary?.BrowserIsDirty() ?? false) ||
                (_secondary?.BrowserIsDirty() ?? false)) | isDirty;

            if (DateTime.UtcNow - _lastLayoutChangeTime < _resizeGracePeriod)
            {
                dirty = true;
            }

            isDirty = false;
            return dirty;
        }

        public void ForceDashReload()
        {
            _primary?.ForceDashReload();
            _secondary?.ForceDashReload();
        }

        public void ForceDashReloadFromName(string dashCode)
        {
            _primary?.ForceDashReloadFromName(dashCode);
            _secondary?.ForceDashReloadFromName(dashCode);
        }

        public void KeepVideoAlive()
        {
            _primary?.KeepVideoAlive();
            _secondary?.KeepVideoAlive();
        }

        public void MarkDirty()
        {
            isDirty = true;
            _primary?.MarkDirty();
            _secondary?.MarkDirty();
        }

        /// <summary>
        /// New offsets can carry a new margin, which moves the pane rectangles, so the layout is
        /// recomputed under the lock.
        /// </summary>
        public void ApplyOffsets(IScreenOffsetsSettings screenOffsetsSettings)
        {
            lock (lockObject)
            {
                OffsetSettings = screenOffsetsSettings ?? new ScreenOffsetsSettings();
                RecomputeLayout();
            }
        }

        public byte[] BrowserBitmap()
        {
            lock (lockObject)
            {
                // During a resize grace period, serve the last good composite
                // instead of a blank buffer.
                var inGracePeriod =
                    DateTime.UtcNow - _lastLayoutChangeTime < _resizeGracePeriod &&
                    _lastValidComposite != null &&
                    _lastValidComposite.Length == _renderWidth * _renderHeight * BytesPerPixel;

                // In pass-through mode the primary renders at full size and applies the offsets
                // itself, so its bytes are returned unchanged.
                if (!_composedMode)
                {
                    if (!_primary.RenderReady())
                    {
                        return inGracePeriod ? _lastValidComposite : GetBlankBuffer();
                    }
                    var raw = _primary.BrowserBitmap() ?? Array.Empty<byte>();
                    Source.NotifyCefPrimaryFrame(raw, _renderWidth, _renderHeight);
                    _lastValidComposite = raw;
                    return raw;
                }

                // Composed mode requires both panes to be ready before drawing anything.
                if (!RenderReady())
                {
                    return inGracePeriod ? _lastValidComposite : GetBlankBuffer();
                }

                // Rebuilds the surface if the size changed or a layout change released it.
                EnsureSkiaSurface();
                // Clearing is needed because the margins and the shift leave areas that no pane
                // covers.
                _canvas.Clear(SKColors.Transparent);

                // In split mode the primary was given ApplyOffsets(null), so the shift is applied
                // here to the whole canvas.
                var dx = OffsetSettings?.LeftRightShift ?? 0;
                var dy = OffsetSettings?.TopBottomShift ?? 0;

                // Save and Restore scope the translation to this frame, so shifts do not build up
                // across calls.
                _canvas.Save();
                _canvas.Translate(dx, dy);

                if (_primary?.RenderReady() == true)
                {
                    var primaryBytes = _primary.BrowserBitmap();
                    // The primary frame is reported at pane size, not at full render size.
                    Source.NotifyCefPrimaryFrame(primaryBytes, _primaryRect.Width, _primaryRect.Height);
                    DrawBytes(_canvas, primaryBytes, _primaryRect);
                }

                if (_secondary?.RenderReady() == true)
                {
                    DrawBytes(_canvas, _secondary.BrowserBitmap(), _secondaryRect);
                }

                // Drawn inside the translation, so the divider moves with the panes.
                DrawSplitLine(_canvas);

                _canvas.Restore();

                // The pinned buffer is returned directly, and the next call draws over it.
                _lastValidComposite = _compositeBuffer;
                return _compositeBuffer;
            }
        }

        /// <summary>
        /// Zeroed bytes are transparent black in premultiplied BGRA.
        /// </summary>
        private byte[] GetBlankBuffer()
        {
            EnsureBuffer();
            Array.Clear(_compositeBuffer, 0, _compositeBuffer.Length);
            return _compositeBuffer;
        }

        private void EnsureBuffer()
        {
            // The surface points into the old pinned array, so it is released before a new array
            // replaces it.
            if (_compositeBuffer == null ||
                _lastBufferWidth != _renderWidth ||
                _lastBufferHeight != _renderHeight)
            {
                ReleaseSkiaSurface();
                _compositeBuffer = new byte[_renderWidth * _renderHeight * BytesPerPixel];
                _lastBufferWidth = _renderWidth;
                _lastBufferHeight = _renderHeight;
            }
        }

        private void EnsureSkiaSurface()
        {
            // Fast path when a surface of the current size already exists.
            if (_skiaInitialized && _imageInfo.Width == _renderWidth && _imageInfo.Height == _renderHeight)
            {
                return;
            }

            EnsureBuffer();

            _imageInfo = new SKImageInfo(_renderWidth, _renderHeight, SKColorType.Bgra8888, SKAlphaType.Premul);

            // Also frees the old pin before the new buffer is pinned.
            ReleaseSkiaSurface();

            _compositeBufferHandle = GCHandle.Alloc(_compositeBuffer, GCHandleType.Pinned);

            try
            {
                // Row stride is width * 4; an 800-pixel-wide area gives 3200 bytes per row.
                _surface = SKSurface.Create(_imageInfo, _compositeBufferHandle.AddrOfPinnedObject(), _renderWidth * BytesPerPixel);
                _canvas = _surface.Canvas;
                _skiaInitialized = true;
            }
            catch
            {
                // Unpins the buffer if surface creation fails, then rethrows.
                ReleaseSkiaSurface();
                throw;
            }
        }

        private void ReleaseSkiaSurface()
        {
            // The surface is disposed before its pinned memory is unpinned.
            _canvas = null;

            _surface?.Dispose();
            _surface = null;

            if (_compositeBufferHandle.IsAllocated)
            {
                _compositeBufferHandle.Free();
            }

            _skiaInitialized = false;
        }

        /// <summary>
        /// Wraps the child frame without copying by pointing a pixmap at the fixed array; data must
        /// hold rect.Width * rect.Height * 4 premultiplied BGRA bytes, and it stays pinned only
        /// while the image is drawn at the pane's top-left corner.
        /// </summary>
        private static unsafe void DrawBytes(SKCanvas canvas, byte[] data, Rectangle rect)
        {
            // With no frame or a zero-sized pane nothing is drawn, and the cleared area stays
            // transparent.
            if (data == null || rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            var info = new SKImageInfo(rect.Width, rect.Height, SKColorType.Bgra8888, SKAlphaType.Premul);

            fixed (byte* ptr = data)
            using (var pixmap = new SKPixmap(info, (IntPtr)ptr, rect.Width * BytesPerPixel))
            using (var image = SKImage.FromPixels(pixmap))
            {
                canvas.DrawImage(image, rect.X, rect.Y);
            }
        }

        private void DrawSplitLine(SKCanvas canvas)
        {
            // The divider exists only in split mode.
            if (_secondary == null)
            {
                return;
            }

            var margin = OffsetSettings?.ScreenMargin ?? new ScreenMargin();

            // The colour is copied channel by channel from System.Drawing to Skia; the default
            // transparent colour draws nothing visible.
            using (SKPaint lineColor = new SKPaint
            {
                Color = new SKColor(SplitLineColor.R, SplitLineColor.G, SplitLineColor.B, SplitLineColor.A),
                StrokeWidth = SplitLineThickness,
                IsAntialias = false,
            })
            {

                switch (SplitOrientation)
                {
                    case SplitOrientation.HorizontalPrimaryLeft:
                    case SplitOrientation.HorizontalPrimaryRight:
                        {
                            // Vertical line between side-by-side panes.
                            var lineY0 = Math.Max(_primaryRect.Left, _secondaryRect.Left);
                            var lineY1 = Math.Min(_primaryRect.Right, _secondaryRect.Right);
                            var lineX = (lineY0 + lineY1) * 0.5f;

                            var y0 = (float)margin.Top;
                            // The line runs from the top margin to the render height minus the
                            // bottom margin.
                            var y1 = _renderHeight - margin.Bottom;

                            canvas.DrawLine(lineX, y0, lineX, y1, lineColor);
                            break;
                        }

                    case SplitOrientation.VerticalPrimaryTop:
                    case SplitOrientation.VerticalPrimaryBottom:
                        {
                            // Horizontal line between stacked panes.
                            var lineY0 = Math.Max(_primaryRect.Top, _secondaryRect.Top);
                            var lineY1 = Math.Min(_primaryRect.Bottom, _secondaryRect.Bottom);
                            var lineY = (lineY0 + lineY1) * 0.5f;

                            var x0 = (float)margin.Left;
                            var x1 = _renderWidth - margin.Right;

                            canvas.DrawLine(x0, lineY, x1, lineY, lineColor);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Returns rectangles in margin-local coordinates, primary first. With
        /// HorizontalPrimaryRight, a width of 800 and a split of 300, primary is (500,0,300,h) and
        /// secondary (0,0,500,h). A split of 900 gives primary the full 800 and secondary width 0,
        /// which RecomputeLayout treats as no split.
        /// </summary>
        private static (Rectangle First, Rectangle Second) ComputeRects(
            int totalW, int totalH, SplitOrientation split, int splitSize)
        {
            var full = new Rectangle(0, 0, totalW, totalH);
            // NoSplit or a non-positive size gives primary the whole area and secondary an empty
            // rectangle.
            if (split == SplitOrientation.NoSplit || splitSize <= 0)
            {
                return (full, Rectangle.Empty);
            }

            switch (split)
            {
                case SplitOrientation.HorizontalPrimaryLeft:
                    return (
                        new Rectangle(0, 0, Math.Min(splitSize, totalW), totalH),
                        new Rectangle(Math.Min(splitSize, totalW), 0, Math.Max(0, totalW - splitSize), totalH));

                case SplitOrientation.HorizontalPrimaryRight:
                    return (
                        new Rectangle(Math.Max(0, totalW - splitSize), 0, Math.Min(splitSize, totalW), totalH),
                        new Rectangle(0, 0, Math.Max(0, totalW - splitSize), totalH));

                case SplitOrientation.VerticalPrimaryTop:
                    return (
                        new Rectangle(0, 0, totalW, Math.Min(splitSize, totalH)),
                        new Rectangle(0, Math.Min(splitSize, totalH), totalW, Math.Max(0, totalH - splitSize)));

                case SplitOrientation.VerticalPrimaryBottom:
                    return (
                        new Rectangle(0, Math.Max(0, totalH - splitSize), totalW, Math.Min(splitSize, totalH)),
                        new Rectangle(0, 0, totalW, Math.Max(0, totalH - splitSize)));

                default:
                    return (full, Rectangle.Empty);
            }
        }

        /// <summary>
        /// Only PrimarySplit reaches the primary; every other target goes to the secondary and does
        /// nothing when there is none.
        /// </summary>
        public void DisplayDashboard(GraphicalDashItem shownDash, RenderTarget renderTarget)
        {
            switch (renderTarget)
            {
                case RenderTarget.PrimarySplit:
                    _primary?.DisplayDashboard(shownDash, RenderTarget.PrimarySplit);
                    break;
                default:
                    _secondary?.DisplayDashboard(shownDash, RenderTarget.SecondarySplit);
                    break;
            }
        }

        /// <summary>
        /// The target is rewritten to PrimarySplit or SecondarySplit before forwarding.
        /// </summary>
        public void TriggerDashAction(DashActions dashAction, RenderTarget renderTarget)
        {
            switch (renderTarget)
            {
                case RenderTarget.PrimarySplit:
                    _primary.TriggerDashAction(dashAction, RenderTarget.PrimarySplit);
                    break;
                default:
                    _secondary?.TriggerDashAction(dashAction, RenderTarget.SecondarySplit);
                    break;
            }
        }

        public void TriggerOverlayAction(string actionName, RenderTarget renderTarget)
        {
            switch (renderTarget)
            {
                case RenderTarget.PrimarySplit:
                    _primary.TriggerOverlayAction(actionName, RenderTarget.PrimarySplit);
                    break;
                default:
                    _secondary?.TriggerOverlayAction(actionName, RenderTarget.SecondarySplit);
                    break;
            }
        }

        /// <summary>
        /// Unlike DisplayDashboard, the original target is forwarded unchanged.
        /// </summary>
        public void TriggerAction(string actionName, RenderTarget renderTarget)
        {
            switch (renderTarget)
            {
                case RenderTarget.PrimarySplit:
                    _primary.TriggerAction(actionName, renderTarget);
                    break;
                default:
                    _secondary?.TriggerAction(actionName, renderTarget);
                    break;
            }
        }

        public void SetOverlay(string overlay, RenderTarget renderTarget)
        {
            switch (renderTarget)
            {
                case RenderTarget.PrimarySplit:
                    _primary.SetOverlay(overlay, renderTarget);
                    break;
                default:
                    _secondary?.SetOverlay(overlay, renderTarget);
                    break;
            }
        }
        /// <summary>
        /// Brightness goes to every pane without hit-testing.
        /// </summary>
        public void SetBrightness(double brightness)
        {
            _primary.SetBrightness(brightness);
            _secondary?.SetBrightness(brightness);
        }

        public void SetContrast(double contrast)
        {
            _primary.SetContrast(contrast);
            _secondary?.SetContrast(contrast);
        }

        /// <summary>
        /// A single point is routed to one pane in that pane's coordinates.
        /// </summary>
        public void AddTouchTrace(Point p, String color)
        {
            RouteTouch(p, (r, local) => r.AddTouchTrace(local, color));
        }

        /// <summary>
        /// Sent to both panes without hit-testing, since only an id is given.
        /// </summary>
        public void SetTouchTraceStatus(Int32 id, Boolean active, String color)
        {
            _primary?.SetTouchTraceStatus(id, active, color);
            _secondary?.SetTouchTraceStatus(id, active, color);
        }

        public void ProcessSimpleTouch(Point p)
        {
            RouteTouch(p, (r, local) => r.ProcessSimpleTouch(local));
        }

        public void SetTouchPoints(BitmapTouchPoint[] points)
        {
            // A null or empty set clears the touches of both panes.
            if (points == null || points.Length == 0)
            {
                _primary?.SetTouchPoints(new BitmapTouchPoint[0]);
                _secondary?.SetTouchPoints(new BitmapTouchPoint[0]);
                return;
            }

            // Single-pane: points pass through unchanged, as the primary applies the offsets
            // itself.
            if (_secondary == null)
            {
                _primary?.SetTouchPoints(points);
                return;
            }

            // Panes are drawn shifted by the offsets, so the touches are moved back before hit-testing.
            var shift = new Rectangle(OffsetSettings?.LeftRightShift ?? 0, OffsetSettings?.TopBottomShift ?? 0, 0, 0);
            // Points outside both panes are dropped here, unlike RouteTouch, which sends them to
            // the nearer pane.
            points = points.Select(p => ToLocal(p, shift)).ToArray();
            _primary?.SetTouchPoints(points
                .Where(p => _primaryRect.Contains(p.Point))
                .Select(p => ToLocal(p, _primaryRect))
                .ToArray());

            _secondary?.SetTouchPoints(points
                .Where(p => _secondaryRect.Contains(p.Point))
                .Select(p => ToLocal(p, _secondaryRect))
                .ToArray());
        }

        /// <summary>
        /// Shifts the point back by the offsets, finds the pane that contains it and passes the
        /// action the pane-local point.
        /// </summary>
        private void RouteTouch(Point p, Action<IBitmapDisplayRenderer, Point> action)
        {
            if (_secondary == null)
            {
                action(_primary, p);
                return;
            }

            // Panes are drawn shifted by the offsets, so the touch is moved back before hit-testing.
            var shiftX = OffsetSettings?.LeftRightShift ?? 0;
            var shiftY = OffsetSettings?.TopBottomShift ?? 0;
            p = new Point(p.X - shiftX, p.Y - (int)shiftY);

            if (_primaryRect.Contains(p))
            {
                action(_primary, ToLocal(p, _primaryRect));
            }
            else if (_secondaryRect.Contains(p))
            {
                action(_secondary, ToLocal(p, _secondaryRect));
            }
            else
            {
                // Fallback: route to the nearer region so a stray touch doesn't
                // get lost between the two panes.
                var distToPri = DistanceToRect(p, _primaryRect);
                var distToSec = DistanceToRect(p, _secondaryRect);
                if (distToPri < distToSec)
                {
                    var clamped = ClampToRect(p, _primaryRect);
                    action(_primary, ToLocal(clamped, _primaryRect));
                }
                else
                {
                    var clamped = ClampToRect(p, _secondaryRect);
                    action(_secondary, ToLocal(clamped, _secondaryRect));
                }
            }
        }

        private static Point ToLocal(Point global, Rectangle rect)
        {
            return new Point(global.X - rect.X, global.Y - rect.Y);
        }

        private static BitmapTouchPoint ToLocal(BitmapTouchPoint point, Rectangle rect)
        {
            return new BitmapTouchPoint(point.Id, ToLocal(point.Point, rect), point.State, point.Pressure);
        }

        /// <summary>
        /// Right and Bottom are exclusive, hence the -1, which keeps the clamped point inside the
        /// rectangle.
        /// </summary>
        private static Point ClampToRect(Point p, Rectangle rect)
        {
            return new Point(
                Math.Max(rect.X, Math.Min(rect.Right - 1, p.X)),
                Math.Max(rect.Y, Math.Min(rect.Bottom - 1, p.Y)));
        }

        /// <summary>
        /// Manhattan distance to the centre, not to the nearest edge, so a large pane can lose to a
        /// small one whose edge is farther away.
        /// </summary>
        private static int DistanceToRect(Point p, Rectangle rect)
        {
            var cx = rect.Left + (rect.Width / 2);
            var cy = rect.Top + (rect.Height / 2);
            var dx = Math.Abs(p.X - cx);
            var dy = Math.Abs(p.Y - cy);
            return dx + dy;
        }

        public void ShowDebugger(RenderTarget renderTarget)
        {
            switch (renderTarget)
            {
                case RenderTarget.PrimarySplit:
                    _primary.ShowDebugger(renderTarget);
                    break;
                default:
                    _secondary?.ShowDebugger(renderTarget);
                    break;
            }
        }

        /// <summary>
        /// Sizes are clamped before the comparison, so 0 and 1 count as the same size; an unchanged
        /// size returns without a layout pass or grace period.
        /// </summary>
        public void SetRenderSize(Int32 renderWidth, Int32 renderHeight)
        {
            renderWidth = Math.Max(1, renderWidth);
            renderHeight = Math.Max(1, renderHeight);
            if (renderWidth == _renderWidth && renderHeight == _renderHeight)
            {
                return;
            }
            lock (lockObject)
            {
                _renderWidth = renderWidth;
                _renderHeight = renderHeight;
                RecomputeLayout();
            }
        }

        public void SetSplitSize(SplitOrientation split, Int32 splitSize)
        {
            // An unchanged orientation and size return without recomputing the layout.
            if (SplitOrientation == split && splitSize == SplitSize)
            {
                return;
            }
            lock (lockObject)
            {
                SplitOrientation = split;
                SplitSize = Math.Max(0, splitSize);
                RecomputeLayout();
            }
        }

        /// <summary>
        /// Called under lockObject by every public caller except the constructor.
        /// </summary>
        private void RecomputeLayout()
        {
            var margin = OffsetSettings?.ScreenMargin ?? new ScreenMargin();
            // For 800 wide with 10 px left and right margins, the panes share 780 px; the result
            // never drops below 1.
            var totalW = Math.Max(1, _renderWidth - (margin.Left + margin.Right));
            var totalH = Math.Max(1, _renderHeight - (margin.Top + margin.Bottom));

            var (firstRect, secondRect) = ComputeRects(totalW, totalH, SplitOrientation, SplitSize);

            // Moves the margin-local rectangles back into render coordinates.
            _primaryRect = new Rectangle(firstRect.X + margin.Left, firstRect.Y + margin.Top, firstRect.Width, firstRect.Height);
            _secondaryRect = new Rectangle(secondRect.X + margin.Left, secondRect.Y + margin.Top, secondRect.Width, secondRect.Height);

            // Split mode needs a secondary rectangle of positive width and height; a split size of
            // 0 or one as large as the area yields none.
            var wantsSplit = !_secondaryRect.IsEmpty && _secondaryRect.Width > 0 && _secondaryRect.Height > 0;

            if (wantsSplit)
            {
                if (_primary == null)
                {
                    _primary = new BitmapDisplayRenderer(Source, _primaryRect.Width, _primaryRect.Height, OffsetSettings);
                }

                _primary.SetRenderSize(_primaryRect.Width, _primaryRect.Height);
                // The primary draws without offsets here because the composite step translates
                // both panes together.
                _primary.ApplyOffsets(null); // offsets are applied during the composite step.

                if (_secondary == null)
                {
                    // The secondary is created with null offsets, as the composite step applies
                    // the shift.
                    _secondary = new BitmapDisplayRenderer(Source, _secondaryRect.Width, _secondaryRect.Height, null);
                }
                else
                {
                    _secondary.SetRenderSize(_secondaryRect.Width, _secondaryRect.Height);
                }
            }
            else
            {
                // Back to single-pane behaviour; always keep a primary around so
                // primary-dash plumbing continues to work.
                if (_primary == null)
                {
                    _primary = new BitmapDisplayRenderer(Source, _renderWidth, _renderHeight, OffsetSettings);
                }

                // Single-pane: the primary covers the full render area and applies the offsets
                // itself, matching the pass-through in BrowserBitmap.
                _primary.SetRenderSize(_renderWidth, _renderHeight);
                _primary.ApplyOffsets(OffsetSettings);

                _secondary?.Dispose();
                _secondary = null;
            }

            if (!wantsSplit)
            {
                _secondary?.Dispose();
                _secondary = null;
            }

            _composedMode = wantsSplit;
            // Forces EnsureSkiaSurface to rebuild the surface on the next composite.
            ReleaseSkiaSurface();

            // Starts the grace period that BrowserIsDirty and BrowserBitmap check.
            _lastLayoutChangeTime = DateTime.UtcNow;
            MarkDirty();
        }
    }
}
