/*
 * Lays out one render area as a primary and a secondary rectangle inside the screen margins, runs
 * a child renderer for each, and draws their premultiplied RGBA bitmaps onto a Skia surface that
 * writes straight into one owned buffer. When no secondary region results, it passes the primary's
 * bitmap through unchanged. The constructor, SetRenderSize, SetSplitSize and ApplyOffsets all go
 * through RecomputeLayout, which creates, resizes or disposes the children, forces a surface
 * rebuild and starts a 250 ms grace window. During that window BrowserIsDirty reports dirty, and
 * BrowserBitmap may return the last good frame. Actions go to a child by RenderTarget, and touches
 * go to a child by position.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Composes two BitmapDisplayRenderer instances (primary + secondary)
    /// on a transparent canvas, with an optional split-line between them.
    /// The composited RGBA buffer is returned as if it were a single renderer.
    /// </summary>
    public class BitmapDisplayRendererComposer : IBitmapDisplayRenderer
    {
        /// <summary>
        /// Handed to every child renderer that RecomputeLayout creates.
        /// </summary>
        public BitmapDisplayBase Source { get; }

        public SplitOrientation SplitOrientation { get; private set; }
        /// <summary>
        /// Primary extent in pixels along the split axis: the width for horizontal splits and the
        /// height for vertical ones. Zero means no split.
        /// </summary>
        public int SplitSize { get; private set; }

        /// <summary>
        /// Only a real change marks the composer and both children dirty. The property is assigned
        /// before the lock is taken.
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
        /// Defaults to transparent, so the split line leaves the composite unchanged until a colour
        /// is set.
        /// </summary>
        public Color SplitLineColor { get; private set; } = Color.Transparent;
        public int SplitLineThickness { get; set; } = 2;

        /// <summary>
        /// Never null after construction, because a null argument is replaced by a fresh
        /// ScreenOffsetsSettings.
        /// </summary>
        public IScreenOffsetsSettings OffsetSettings { get; private set; }

        /// <summary>
        /// For this long after a layout change, frames are reported dirty and a not-ready child can
        /// be covered by the last good frame.
        /// </summary>
        private readonly TimeSpan _resizeGracePeriod = TimeSpan.FromMilliseconds(250);
        private DateTime _lastLayoutChangeTime = DateTime.MinValue;
        /// <summary>
        /// In composed mode this holds the same array as _compositeBuffer, not a copy, so each new
        /// composition overwrites it. In pass-through mode it holds the array the primary returned.
        /// </summary>
        private byte[] _lastValidComposite;

        /// <summary>
        /// Held by BrowserBitmap and by each layout change, so a frame is never composed while the
        /// rectangles or the children are being rebuilt.
        /// </summary>
        private object lockObject = new object();

        // Dirty flag - set by external triggers, cleared by BrowserIsDirty
        private bool isDirty;

        // Renderers
        private IBitmapDisplayRenderer _primary;
        /// <summary>
        /// Null whenever the layout has no secondary region. Several methods use this to tell split
        /// mode from single mode.
        /// </summary>
        private IBitmapDisplayRenderer _secondary;

        // Full composite size
        private int _renderWidth;
        /// <summary>
        /// Both sizes are clamped to at least 1.
        /// </summary>
        private int _renderHeight;

        // Per-renderer target rects in the composite frame
        private Rectangle _primaryRect;
        /// <summary>
        /// These rectangles include the margin offsets but not the LeftRightShift or TopBottomShift
        /// values, which are applied as a canvas translation.
        /// </summary>
        private Rectangle _secondaryRect;

        // If false, we’re in pass-through mode (single renderer, no split)
        private bool _composedMode = false;

        // Pixel format bytes
        private const int BytesPerPixel = 4;

        // Composite output buffer (owned by composer)
        private byte[] _compositeBuffer;
        private int _lastBufferWidth;
        /// <summary>
        /// The size the buffer was allocated for. A mismatch with the render size triggers
        /// reallocation.
        /// </summary>
        private int _lastBufferHeight;

        // Skia composition
        private SKSurface _surface;
        private SKCanvas _canvas;
        private SKImageInfo _imageInfo;
        private bool _skiaInitialized = false;
        /// <summary>
        /// Keeps _compositeBuffer pinned for as long as _surface draws into its memory.
        /// </summary>
        private GCHandle _compositePin;

        // ---- ctor / dispose ------------------------------------------------

        public BitmapDisplayRendererComposer(BitmapDisplayBase source,
                                             int renderWidth,
                                             int renderHeight,
                                             SplitOrientation split,
                                             int splitSize,
                                             IScreenOffsetsSettings screenOffsetsSettings)
        {
            _renderWidth = Math.Max(1, renderWidth);
            _renderHeight = Math.Max(1, renderHeight);

            Source = source;
            SplitOrientation = split;
            SplitSize = Math.Max(0, splitSize);

            // A missing settings object becomes a default one, so later code can read margins and
            // shifts without null checks.
            OffsetSettings = screenOffsetsSettings ?? new ScreenOffsetsSettings();

            // Build initial renderers & layout
            RecomputeLayout();
        }

        /// <summary>
        /// The surface is disposed before the pin is released, so Skia never holds a pointer to an
        /// unpinned buffer.
        /// </summary>
        public void Dispose()
        {
            _primary?.Dispose();
            _secondary?.Dispose();
            _compositeBuffer = null;

            _surface?.Dispose();
            _surface = null;
            if (_compositePin.IsAllocated) _compositePin.Free();
            _canvas = null;
            _skiaInitialized = false;
        }

        // ---- IBitmapDisplayRenderer: public surface ----------------------

        public bool BrowserReady()
            => (_primary?.BrowserReady() ?? false) && (_secondary?.BrowserReady() ?? true);

        /// <summary>
        /// The primary is required. A missing secondary counts as ready.
        /// </summary>
        public bool RenderReady()
            => (_primary?.RenderReady() ?? false) && (_secondary?.RenderReady() ?? true);

        /// <summary>
        /// Reading the flag consumes the composer's own flag. The single | still asks the primary
        /// even when isDirty is already set, while || skips the secondary once the primary reports
        /// dirty.
        /// </summary>
        public bool BrowserIsDirty()
        {
            bool dirty = isDirty
                        | ((_primary?.BrowserIsDirty() ?? false)
                        || (_secondary?.BrowserIsDirty() ?? false));

            // Frames are forced dirty during the grace window so that the resized layout keeps
            // being redrawn.
            if ((DateTime.UtcNow - _lastLayoutChangeTime) < _resizeGracePeriod)
            {
                dirty = true;
            }

            isDirty = false;
            return dirty;
        }

        /// <summary>
        /// This and the next forwarding methods reach whichever children currently exist.
        /// </summary>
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

        /// <summary>
        /// Also propagates to both children, so their next BrowserIsDirty call can report a redraw.
        /// </summary>
        public void MarkDirty()
        {
            isDirty = true;
            _primary?.MarkDirty();
            _secondary?.MarkDirty();
        }

        /// <summary>
        /// RecomputeLayout decides where the new offsets go: the primary receives them in single
        /// mode, and the composer applies them itself in split mode.
        /// </summary>
        public void ApplyOffsets(IScreenOffsetsSettings screenOffsetsSettings)
        {
            lock (lockObject)
            {
                OffsetSettings = screenOffsetsSettings ?? new ScreenOffsetsSettings();
                RecomputeLayout(); // layout handles child offsets (primary only)
            }
        }

        /// <summary>
        /// Returns one frame of size _renderWidth × _renderHeight × 4 bytes, either passed through
        /// from the primary or composed here.
        /// </summary>
        public byte[] BrowserBitmap()
        {
            lock (lockObject)
            {
                bool hadRecentLayoutChange = (DateTime.UtcNow - _lastLayoutChangeTime) < _resizeGracePeriod;

                // The length check rejects a frame made before a resize. For example, an 800×480
                // frame needs 800 × 480 × 4 = 1,536,000 bytes, so a 1,228,800-byte frame from
                // 640×480 is not reused.
                bool haveLastValid =
                    _lastValidComposite != null &&
                    _lastValidComposite.Length == _renderWidth * _renderHeight * BytesPerPixel;

                // Single mode hands the primary's frame through without drawing.
                if (!_composedMode)
                {
                    // 1) grab; keep alive if we had a recent layout change and had a last valid composition
                    if (!_primary.RenderReady())
                    {
                        if (hadRecentLayoutChange && haveLastValid)
                        {
                            return _lastValidComposite;
                        }
                        // Without a usable earlier frame, a not-ready renderer yields a fully
                        // transparent frame.
                        return GetBlankBuffer();
                    }

                    // The primary's array is returned and remembered as it is, not copied. A null
                    // result becomes an empty array.
                    var data = _primary.BrowserBitmap() ?? Array.Empty<byte>();
                    _lastValidComposite = data;
                    return data;
                }
                else
                {
                    // 1) grab; keep alive if we had layout change and had a last valid composition
                    if (!RenderReady())
                    {
                        // Reuses the earlier composite only while the grace window is open and its
                        // size still matches.
                        if (hadRecentLayoutChange && haveLastValid)
                        {
                            return _lastValidComposite;
                        }
                        return GetBlankBuffer();
                    }

                    // Rebuilds the surface after any layout change, because RecomputeLayout clears
                    // _skiaInitialized.
                    EnsureSkiaSurface();

                    // Fully transparent base
                    _canvas.Clear(SKColors.Transparent);

                    // First save the canvas state, translate by render offset, and restore it afterward
                    int offsetX = OffsetSettings?.LeftRightShift ?? 0;
                    // The shift moves the whole composite, split line included, as one piece. The
                    // margins are already part of the rectangles.
                    int offsetY = OffsetSettings?.TopBottomShift ?? 0;
                    // The canvas is reused across frames, so the translation must be undone by the
                    // matching Restore. Without it, the shift would build up every frame.
                    _canvas.Save();
                    _canvas.Translate(offsetX, offsetY);

                    // Draw primary
                    if (_primary?.RenderReady() ?? false)
                    {
                        // Each child's readiness is checked again here, and a missing secondary is
                        // simply skipped.
                        var bytes = _primary.BrowserBitmap(); // RGBA premul
                        DrawBytes(_canvas, bytes, _primaryRect);
                    }

                    // Draw secondary (if configured)
                    if (_secondary?.RenderReady() ?? false)
                    {
                        var bytes = _secondary.BrowserBitmap(); // RGBA premul
                        DrawBytes(_canvas, bytes, _secondaryRect);
                    }

                    // Draw the split line over the canvas
                    DrawSplitLine(_canvas);

                    // Undoes the translation made after Save.
                    _canvas.Restore();

                    // The Skia surface wrote into _compositeBuffer through its pinned memory, so
                    // the buffer already holds the finished frame.
                    _lastValidComposite = _compositeBuffer;
                    return _compositeBuffer;
                }
            }
        }

        /// <summary>
        /// Zeroed bytes are transparent black. When _lastValidComposite is this same array,
        /// clearing it blanks that frame as well.
        /// </summary>
        private byte[] GetBlankBuffer()
        {
            EnsureBuffer();
            Array.Clear(_compositeBuffer, 0, _compositeBuffer.Length);
            return _compositeBuffer;
        }

        // ---- Internals -----------------------------------------------------

        private void EnsureBuffer()
        {
            // Reallocates only when the size changes, for example 800×480 × 4 = 1,536,000 bytes.
            // The surface must then be rebuilt, because it points at the old array.
            if (_compositeBuffer == null
                || _lastBufferWidth != _renderWidth
                || _lastBufferHeight != _renderHeight)
            {
                _compositeBuffer = new byte[_renderWidth * _renderHeight * BytesPerPixel];
                _lastBufferWidth = _renderWidth;
                _lastBufferHeight = _renderHeight;
                _skiaInitialized = false;
            }
        }

        /// <summary>
        /// Wraps the managed buffer in a Skia surface without copying. The buffer is pinned with a
        /// handle that is held until the surface is rebuilt or disposed.
        /// </summary>
        private unsafe void EnsureSkiaSurface()
        {
            // Skips the rebuild only when the surface is flagged valid and its size still matches.
            if (_skiaInitialized && _imageInfo.Width == _renderWidth && _imageInfo.Height == _renderHeight)
                return;

            // The buffer is settled first, so the new pin targets the current array.
            EnsureBuffer();

            // Uses premultiplied RGBA, the same layout the children return and DrawBytes reads.
            _imageInfo = new SKImageInfo(_renderWidth, _renderHeight, SKColorType.Rgba8888, SKAlphaType.Premul);

            // The old surface goes before the old pin is freed, and a new pin is taken for the
            // current buffer.
            _surface?.Dispose();
            if (_compositePin.IsAllocated) _compositePin.Free();
            _compositePin = GCHandle.Alloc(_compositeBuffer, GCHandleType.Pinned);
            // Rows are tightly packed, so the row stride is width × 4 bytes.
            _surface = SKSurface.Create(_imageInfo, _compositePin.AddrOfPinnedObject(), _renderWidth * BytesPerPixel);
            _canvas = _surface.Canvas;
            _skiaInitialized = true;
        }

        // Draw a byte[] RGBA premul at an offset
        private static unsafe void DrawBytes(SKCanvas canvas, byte[] data, Rectangle rect)
        {
            // A missing bitmap or an empty target rectangle draws nothing.
            if (data == null || rect.Width <= 0 || rect.Height <= 0)
                return;

            // Reads data as rect.Width × rect.Height tightly packed pixels. This is why each child
            // is resized to exactly its rectangle.
            var info = new SKImageInfo(rect.Width, rect.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
            // The pixmap only points at data, so the image is drawn inside the fixed block, while
            // the array is still pinned.
            fixed (byte* p = data)
            {
                using var pix = new SKPixmap(info, (IntPtr)p, rect.Width * BytesPerPixel);
                using var img = SKImage.FromPixels(pix);
                canvas.DrawImage(img, rect.X, rect.Y);
            }
        }

        private void DrawSplitLine(SKCanvas canvas)
        {
            // A line is drawn only when two regions exist.
            if (_secondary == null)
                return;

            var margin = OffsetSettings?.ScreenMargin ?? new ScreenMargin();

            // Create an SkPaint from the existing color
            using var paint = new SKPaint
            {
                Color = new SKColor(SplitLineColor.R, SplitLineColor.G, SplitLineColor.B, SplitLineColor.A),
                StrokeWidth = SplitLineThickness,
                IsAntialias = false
            };

            switch (SplitOrientation)
            {
                case SplitOrientation.HorizontalPrimaryLeft:
                case SplitOrientation.HorizontalPrimaryRight:
                    {
                        float overlapLeft = Math.Max(_primaryRect.Left, _secondaryRect.Left);
                        float overlapRight = Math.Min(_primaryRect.Right, _secondaryRect.Right);
                        // With adjacent rectangles, this midpoint is their shared edge. With
                        // margins of 0, a width of 800 and a split of 300 (primary on the left),
                        // the primary is 0–300 and the secondary is 300–800: max left 300, min
                        // right 300, so x = 300.
                        float x = (overlapLeft + overlapRight) * 0.5f;
                        // The line spans only the height inside the margins.
                        float y0 = margin.Top, y1 = _renderHeight - margin.Bottom;

                        // Use canvas.DrawLine with SkPaint
                        canvas.DrawLine(x, y0, x, y1, paint);
                    }
                    break;

                case SplitOrientation.VerticalPrimaryTop:
                case SplitOrientation.VerticalPrimaryBottom:
                    {
                        float overlapTop = Math.Max(_primaryRect.Top, _secondaryRect.Top);
                        float overlapBottom = Math.Min(_primaryRect.Bottom, _secondaryRect.Bottom);
                        // Same idea on the vertical axis: the midpoint of the two rectangles'
                        // overlap falls on their shared edge.
                        float y = (overlapTop + overlapBottom) * 0.5f;
                        float x0 = margin.Left, x1 = _renderWidth - margin.Right;

                        // Use canvas.DrawLine with SkPaint
                        canvas.DrawLine(x0, y, x1, y, paint);
                    }
                    break;
            }
        }

        /// <summary>
        /// Works in margin-free drawable coordinates. The primary takes splitSize, clamped to the
        /// total, and the secondary takes the rest. For example, a width of 800 with a split of
        /// 1000 gives the primary 800 and the secondary width 0, which RecomputeLayout treats as no
        /// split.
        /// </summary>
        private static (Rectangle primary, Rectangle secondary) ComputeRects(int totalW, int totalH, SplitOrientation split, int splitSize)
        {
            var whole = new Rectangle(0, 0, totalW, totalH);
            // No orientation or a zero size gives the primary the whole area and the secondary an
            // empty rectangle.
            if (split == SplitOrientation.None || splitSize <= 0)
                return (whole, Rectangle.Empty);

            switch (split)
            {
                case SplitOrientation.HorizontalPrimaryLeft:
                    return (
                        new Rectangle(0, 0, Math.Min(splitSize, totalW), totalH),
                        new Rectangle(Math.Min(splitSize, totalW), 0, Math.Max(0, totalW - splitSize), totalH)
                    );
                // Here the primary is anchored to the far edge, starting at totalW − splitSize,
                // and the secondary fills the left side.
                case SplitOrientation.HorizontalPrimaryRight:
                    return (
                        new Rectangle(Math.Max(0, totalW - splitSize), 0, Math.Min(splitSize, totalW), totalH),
                        new Rectangle(0, 0, Math.Max(0, totalW - splitSize), totalH)
                    );
                case SplitOrientation.VerticalPrimaryTop:
                    return (
                        new Rectangle(0, 0, totalW, Math.Min(splitSize, totalH)),
                        new Rectangle(0, Math.Min(splitSize, totalH), totalW, Math.Max(0, totalH - splitSize))
                    );
                case SplitOrientation.VerticalPrimaryBottom:
                    return (
                        new Rectangle(0, Math.Max(0, totalH - splitSize), totalW, Math.Min(splitSize, totalH)),
                        new Rectangle(0, 0, totalW, Math.Max(0, totalH - splitSize))
                    );
                default:
                    return (whole, Rectangle.Empty);
            }
        }

        // ---- Routing: explicit targets; touches still route by position ----

        public void DisplayDashboard(GraphicalDashItem shownDash, RenderTarget renderTarget)
        {
            // Any target other than PrimarySplit goes to the secondary. With no secondary, the
            // call does nothing.
            if (renderTarget == RenderTarget.PrimarySplit)
            {
                _primary?.DisplayDashboard(shownDash, RenderTarget.PrimarySplit);
                return;
            }

            _secondary?.DisplayDashboard(shownDash, RenderTarget.SecondarySplit);
        }

        /// <summary>
        /// The child receives an explicit PrimarySplit or SecondarySplit. TriggerAction, SetOverlay
        /// and ShowDebugger pass the caller's target on unchanged.
        /// </summary>
        public void TriggerDashAction(Models.DashActions dashAction, RenderTarget renderTarget)
        {
            if (renderTarget == RenderTarget.PrimarySplit)
            {
                _primary.TriggerDashAction(dashAction, RenderTarget.PrimarySplit);
                return;
            }

            _secondary?.TriggerDashAction(dashAction, RenderTarget.SecondarySplit);
        }

        public void TriggerOverlayAction(string actionName, RenderTarget renderTarget)
        {
            if (renderTarget == RenderTarget.PrimarySplit)
            {
                _primary.TriggerOverlayAction(actionName, RenderTarget.PrimarySplit);
                return;
            }

            _secondary?.TriggerOverlayAction(actionName, RenderTarget.SecondarySplit);
        }

        public void TriggerAction(string actionName, RenderTarget renderTarget)
        {
            if (renderTarget == RenderTarget.PrimarySplit)
            {
                _primary.TriggerAction(actionName, renderTarget);
                return;
            }

            _secondary?.TriggerAction(actionName, renderTarget);
        }

        public void SetOverlay(string overlay, RenderTarget renderTarget)
        {
            if (renderTarget == RenderTarget.PrimarySplit)
            {
                _primary.SetOverlay(overlay, renderTarget);
                return;
            }

            _secondary?.SetOverlay(overlay, renderTarget);
        }

        /// <summary>
        /// Brightness and contrast are applied to both children alike.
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
        /// The four touch entry points share RouteTouch, which picks a child and converts the point
        /// into that child's coordinates.
        /// </summary>
        public void AddTouchTrace(Point p) => RouteTouch(p, (r, local) => r.AddTouchTrace(local));
        public void ProcessSimpleTouch(Point p) => RouteTouch(p, (r, local) => r.ProcessSimpleTouch(local));
        public void SetPressed(Point p) => RouteTouch(p, (r, local) => r.SetPressed(local));
        public void SetReleased(Point p) => RouteTouch(p, (r, local) => r.SetReleased(local));

        /// <summary>
        /// In single mode the point goes to the primary as it is, because that renderer applies its
        /// own offsets.
        /// </summary>
        private void RouteTouch(Point p, Action<IBitmapDisplayRenderer, Point> action)
        {
            if (_secondary == null)
            {
                action(_primary, p);
                return;
            }

            // Rects hold margins but not the LeftRightShift/TopBottomShift translation, so
            // the point is shifted back before hit-testing.
            p = new Point(p.X - (OffsetSettings?.LeftRightShift ?? 0), p.Y - (OffsetSettings?.TopBottomShift ?? 0));
            // A hit inside a region goes to that child, with the point made relative to the
            // region's top-left corner.
            if (_primaryRect.Contains(p))
            {
                action(_primary, ToLocal(p, _primaryRect));
                return;
            }
            if (_secondaryRect.Contains(p))
            {
                action(_secondary, ToLocal(p, _secondaryRect));
                return;
            }

            // A point outside both regions goes to the nearer region centre and is clamped inside
            // it. For primary (0,0,300,480), secondary (300,0,500,480) and point (−10,100):
            // 160+140 = 300 against 560+140 = 700, so it goes to the primary at local (0,100).
            if (DistanceToRect(p, _primaryRect) < DistanceToRect(p, _secondaryRect))
                action(_primary, ToLocal(ClampToRect(p, _primaryRect), _primaryRect));
            else
                action(_secondary, ToLocal(ClampToRect(p, _secondaryRect), _secondaryRect));
        }

        private static Point ToLocal(Point global, Rectangle rect) => new Point(global.X - rect.X, global.Y - rect.Y);
        /// <summary>
        /// Right − 1 and Bottom − 1 keep the point on the last pixel inside the rectangle.
        /// </summary>
        private static Point ClampToRect(Point p, Rectangle rect) => new Point(
                Math.Max(rect.X, Math.Min(rect.Right - 1, p.X)),
                Math.Max(rect.Y, Math.Min(rect.Bottom - 1, p.Y)));
        /// <summary>
        /// Manhattan distance to the rectangle's centre, not to its nearest edge.
        /// </summary>
        private static int DistanceToRect(Point p, Rectangle rect)
        {
            int cx = rect.Left + rect.Width / 2;
            int cy = rect.Top + rect.Height / 2;
            int dx = Math.Abs(p.X - cx);
            int dy = Math.Abs(p.Y - cy);
            return dx + dy;
        }

        public void ShowDebugger(RenderTarget renderTarget)
        {
            if (renderTarget == RenderTarget.PrimarySplit)
            {
                _primary.ShowDebugger(renderTarget);
                return;
            }

            _secondary?.ShowDebugger(renderTarget);
        }

        /// <summary>
        /// After clamping to 1, an unchanged size returns before the lock is taken and triggers no
        /// relayout.
        /// </summary>
        public void SetRenderSize(int renderWidth, int renderHeight)
        {
            renderWidth = Math.Max(1, renderWidth);
            renderHeight = Math.Max(1, renderHeight);

            if (renderWidth == _renderWidth && renderHeight == _renderHeight)
                return;

            lock (lockObject)
            {
                _renderWidth = renderWidth;
                _renderHeight = renderHeight;
                RecomputeLayout();
            }
        }

        /// <summary>
        /// The stored size is clamped, so a negative request such as −5 differs from a stored 0 and
        /// still runs a relayout, which stores 0.
        /// </summary>
        public void SetSplitSize(SplitOrientation split, int splitSize)
        {
            if (SplitOrientation == split && splitSize == SplitSize)
                return;

            lock (lockObject)
            {
                SplitOrientation = split;
                SplitSize = Math.Max(0, splitSize);
                RecomputeLayout();
            }
        }

        /// <summary>
        /// Margins shrink the area, ComputeRects splits it, and the split is shifted back into
        /// render coordinates.
        /// </summary>
        private void RecomputeLayout()
        {
            var margin = OffsetSettings?.ScreenMargin ?? new ScreenMargin();

            //At this point, we have a singular render - determine the bitmaps we care about and
            //which renderers we need for outputting
            int drawableWidth = Math.Max(1, _renderWidth - (margin.Left + margin.Right));
            // Clamped to 1, so margins that are larger than the render size still leave a 1-pixel
            // area.
            int drawableHeight = Math.Max(1, _renderHeight - (margin.Top + margin.Bottom));

            (Rectangle primaryRect, Rectangle secondaryRect) = ComputeRects(drawableWidth, drawableHeight, SplitOrientation, SplitSize);

            // After this shift an empty secondary can have a nonzero position, which is why
            // wantSplit checks the width and height rather than relying on IsEmpty alone.
            _primaryRect = new Rectangle(primaryRect.X + margin.Left, primaryRect.Y + margin.Top, primaryRect.Width, primaryRect.Height);
            _secondaryRect = new Rectangle(secondaryRect.X + margin.Left, secondaryRect.Y + margin.Top, secondaryRect.Width, secondaryRect.Height);

            bool wantSplit = !_secondaryRect.IsEmpty && _secondaryRect.Width > 0 && _secondaryRect.Height > 0;

            if (wantSplit)
            {
                // Create or resize primary to its region; offsets are applied by the composer
                if (_primary == null)
                    _primary = new BitmapDisplayRenderer(Source, _primaryRect.Width, _primaryRect.Height, OffsetSettings);

                // In split mode the primary is sized to its region and given no offsets, because
                // the composer applies the margins through the rectangles and the shift through
                // the canvas translation.
                _primary.SetRenderSize(_primaryRect.Width, _primaryRect.Height);
                _primary.ApplyOffsets(null);

                // Create or resize secondary to its region (no offsets)
                if (_secondary == null)
                    _secondary = new BitmapDisplayRenderer(Source, _secondaryRect.Width, _secondaryRect.Height, null);
                else
                    _secondary.SetRenderSize(_secondaryRect.Width, _secondaryRect.Height);
            }
            else
            {
                // Single mode: primary full size, offsets applied
                if (_primary == null)
                    _primary = new BitmapDisplayRenderer(Source, _renderWidth, _renderHeight, OffsetSettings);

                // In single mode the primary renders at full size with the offsets applied, and
                // BrowserBitmap passes its frame through.
                _primary.SetRenderSize(_renderWidth, _renderHeight);
                _primary.ApplyOffsets(OffsetSettings);

                _secondary?.Dispose();
                _secondary = null;
            }

            // Dispose secondary if we don't need one
            if (!wantSplit)
            {
                _secondary?.Dispose();
                _secondary = null;
            }

            // Ensure buffers/Skia surfaces get rebuilt lazily
            _composedMode = wantSplit;
            // Forces the Skia surface to be rebuilt on the next composed frame, even when the size
            // is unchanged.
            _skiaInitialized = false;
            // Starts the grace window used by BrowserIsDirty and BrowserBitmap.
            _lastLayoutChangeTime = DateTime.UtcNow;

            MarkDirty();
        }
    }
}
