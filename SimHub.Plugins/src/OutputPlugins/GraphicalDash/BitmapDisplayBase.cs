/*
 * Drives one bitmap display device from a dedicated render thread. StartRefresh signals an
 * auto-reset event, and each signal lets Worker run one pass: it opens the device if it is closed,
 * picks the idle or running dashboard, builds or reuses the renderer composer, forwards touch and
 * LED data, and sends a paced frame through SendPicture to the abstract SendBitmap. Derived
 * classes supply the device I/O: open, close, clear, brightness, bitmap and touch points. This
 * base owns the connection policy. Settings changes, USB changes, sleep, shutdown and device
 * errors set shared timestamps and counters (forceResetTime, lastOpenAttempt, lastDeviceCount),
 * which the next pass reads to close or reopen the device. Dispose stops the thread and removes
 * every subscription made in the constructor.
 */
using GameReaderCommon;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TaltaZa;
using SimHub.BitmapDisplay.Core;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using Point = System.Drawing.Point;
namespace SimHub.Plugins.OutputPlugins.GraphicalDash {
    public abstract class BitmapDisplayBase : INotifyPropertyChanged {
        /// <summary>
        /// Raised from SendPicture with each frame exactly as it is passed to SendBitmap, so in
        /// portrait mode it carries the rotated buffer. Handler exceptions are logged and swallowed
        /// by NotifyRenderedFrame, so they never abort the send.
        /// </summary>
        internal event EventHandler<RenderedFrameEventArgs>? RenderedFrameAvailable;
        /// <summary>
        /// Raised only through NotifyCefPrimaryFrame, which the renderer side calls. As with the
        /// other frame event, handler exceptions are logged and swallowed.
        /// </summary>
        internal event EventHandler<RenderedFrameEventArgs>? CefPrimaryFrameAvailable;

        #region Generic platform agnostic bitmap display code

        /// <summary>
        /// Created lazily by CreateRenderer on the render thread and reused across passes.
        /// CloseRenderer disposes it and sets it to null. Many handlers use ?. on it because they
        /// can fire while it is null.
        /// </summary>
        private BitmapDisplayRendererComposer? _renderer;

        private BitmapDisplayRendererComposer? Renderer {
            get => _renderer;
            set {
                if (Equals(_renderer, value)) {
                    return;
                }
                _renderer = value;
                OnPropertyChanged(nameof(Renderer));
            }

        }

        /// <summary>
        /// Returns true to force pictures resend even if nothing has changed
        /// </summary>
        public virtual bool ForceRender() {
            return false;
        }

        public string? FriendlyName {
            get => _friendlyName; set {
                if (String.Equals(_friendlyName, value, StringComparison.Ordinal))
                    return;
                _friendlyName = value;
                OnPropertyChanged(nameof(FriendlyName));
            }
        }
        /// <summary>
        /// The time of the last OpenDisplay attempt, used to throttle reopening to one try every 5
        /// s. Setting it to DateTime.MinValue makes the next pass retry at once.
        /// </summary>
        private DateTime lastOpenAttempt {
            get => _lastOpenAttempt; set {
                if (DateTime.Equals(_lastOpenAttempt, value))
                    return;
                _lastOpenAttempt = value;
                OnPropertyChanged(nameof(lastOpenAttempt));
            }
        }
        #endregion

        /// <summary>
        /// Fed only in SendPicture with the interval between passes that get through the refresh
        /// gate, to produce Settings.EffectiveRequestsFPS.
        /// </summary>
        MovingAVG EffectiveFps = new MovingAVG();
        MovingAVG EffectiveRequestsFps = new MovingAVG();

        /// <summary>
        /// -1 means "unknown", so the next SetBrightnessInternal call always sends a value.
        /// CloseAll restores it to -1.
        /// </summary>
        int lastBrightness = -1;
        /// <summary>
        /// With LimitAutoReconnects, an open attempt is allowed only while this is -1. Each attempt
        /// sets it to 0. A USB change, CloseAll or a send error sets it back to -1, which allows
        /// one more attempt.
        /// </summary>
        int lastDeviceCount = -1;
        /// <summary>
        /// Starts signaled, so the first Worker pass runs without waiting. Each Set lets exactly
        /// one pass through, because an AutoResetEvent resets itself on release.
        /// </summary>
        AutoResetEvent resetEvent = new AutoResetEvent(true);

        Color[] lastExternalLedsControllerData = new Color[0];
        /// <summary>
        /// Set at the end of every Worker pass. The sleep and shutdown handlers wait on it in 200
        /// ms steps and check IsLCDOpen after each wake-up.
        /// </summary>
        AutoResetEvent renderEvent = new AutoResetEvent(false);

        /// <summary>
        /// Registers this instance on its settings and subscribes to settings, margin, action, USB
        /// and system power and session events. The stopwatch started here is the clock for frame
        /// pacing. No thread starts until StartRefresh is called.
        /// </summary>
        public BitmapDisplayBase(int displayWidth, int displayHeight, string displayTypeName, BitmapDisplaySettings settings, int touchDebounce = 300) {
            StopWatch = new Stopwatch();
            StopWatch.Start();
            settings.BitmapDisplayInstance = this;
            this.DisplayWidth = displayWidth;
            this.DisplayHeight = displayHeight;
            this.touchDebounce = touchDebounce;
            this.DisplayTypeName = displayTypeName;
            this.Settings = settings;
            Settings.PropertyChanged += Settings_PropertyChanged;
            Settings.ScreenMargin.PropertyChanged += ScreenMargin_PropertyChanged;
            // LimitAutoReconnects is virtual and is read here, during base construction. Dispose
            // removes the USB handler unconditionally; removing a handler that was never added
            // does nothing for a C# event.
            if (LimitAutoReconnects) {
                USBChangeDetectorService.DevicesChanged += USBChangeDetectorService_DevicesChanged;
            }
            settings.ActionTriggered += Settings_ActionTriggered;
            settings.OverlayActionTriggered += Settings_OverlayActionTriggered;
            settings.SplitActionTriggered += Settings_SplitActionTriggered;
            SystemEvents.PowerModeChanged += OnPowerChange;
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
        }

        private void ScreenMargin_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
            Renderer?.ApplyOffsets(this.Settings);
        }

        /// <summary>
        /// Only the seven navigation and action names are forwarded, and always to the primary
        /// split's overlay. Any other string is ignored.
        /// </summary>
        private void Settings_OverlayActionTriggered(object? sender, string e) {
            if ((new string[] { "ActionA", "ActionB", "ActionC", "ActionD", "NextScreen", "PreviousScreen", "FirstScreen" }).Contains(e)) {
                Renderer?.TriggerOverlayAction(e, RenderTarget.PrimarySplit);
            }
        }

        /// <summary>
        /// Navigation actions go to the primary split's renderer and are dropped while no renderer
        /// exists. The two cycle actions change the selected dashboard in settings instead. Unknown
        /// names fall through the switch and are ignored.
        /// </summary>
        protected void Settings_ActionTriggered(object? sender, string e) {
            switch (e) {
                case "ActionA":
                case "ActionB":
                case "ActionC":
                case "ActionD":
                case "NextScreen":
                case "PreviousScreen":
                case "FirstScreen":
                    Renderer?.TriggerAction(e, RenderTarget.PrimarySplit);
                    break;
                case "CycleNextDash":
                    CycleDashboard(true);
                    break;
                case "CyclePreviousDash":
                    CycleDashboard(false);
                    break;
            }
        }

        /// <summary>
        /// The 0→1 compare-exchange on dashboardSelectionChangeInProgress drops any cycle request
        /// that arrives while another is still running, instead of queuing it.
        /// </summary>
        private void CycleDashboard(bool next) {
            if (Interlocked.CompareExchange(ref dashboardSelectionChangeInProgress, 1, 0) != 0) {
                return;
            }

            try {
                // The playlist manager chooses the dash after or before the current one. The
                // result is written to CurrentDashboard, and the next worker pass loads it through
                // LoadCurrentDash.
                var changeDashboard = new Action(() => {
                    Settings.CurrentDashboard.DashboardEx = (next
                        ? Settings.DashPlaylistManager.GetNextDash((GraphicalDashItem)Settings.CurrentDashboard)
                        : Settings.DashPlaylistManager.GetPreviousDash((GraphicalDashItem)Settings.CurrentDashboard))!;
                });

                var dispatcher = Application.Current?.Dispatcher;
                // Runs inline when there is no WPF application or the caller is already on the UI
                // thread. Otherwise Invoke blocks until the UI thread has applied the change, so
                // the flag stays set for the whole change.
                if (dispatcher == null || dispatcher.CheckAccess()) {
                    changeDashboard();
                } else {
                    dispatcher.Invoke(changeDashboard);
                }
            }
            finally {
                // Cleared in finally, so an exception from the playlist lookup cannot leave
                // cycling blocked for good.
                Interlocked.Exchange(ref dashboardSelectionChangeInProgress, 0);
            }
        }

        private void Settings_SplitActionTriggered(object? sender, string e) {
            if ((new string[] { "ActionA", "ActionB", "ActionC", "ActionD", "NextScreen", "PreviousScreen", "FirstScreen" }).Contains(e)) {
                Renderer?.TriggerAction(e, RenderTarget.SecondarySplit);
            }
        }

        /// <summary>
        /// Setting computerSuspended makes GetForceResetStatus report a reset, and the worker then
        /// runs CloseAll. This handler loops until the worker has closed the device, so the screen
        /// is blanked before the session ends. Nothing here clears the flag again.
        /// </summary>
        private void SystemEvents_SessionEnding(object? sender, SessionEndingEventArgs e) {
            computerSuspended = true;
            if (IsLCDOpen()) {
                Logging.Current.Info(DisplayTypeName + " : Computer going to shutdown, stopping screen");
                while (IsLCDOpen()) {
                    renderEvent.Reset();
                    renderEvent.WaitOne(200);
                }
            }
        }

        private bool computerSuspended {
            get => _computerSuspended; set {
                if (_computerSuspended == value)
                    return;
                _computerSuspended = value;
                OnPropertyChanged(nameof(computerSuspended));
            }
        }
        private DateTime forceResetTime {
            get => _forceResetTime; set {
                if (DateTime.Equals(_forceResetTime, value))
                    return;
                _forceResetTime = value;
                OnPropertyChanged(nameof(forceResetTime));
            }
        }

        /// <summary>
        /// On Suspend, this blocks the system event the same way the session-end handler does,
        /// until the worker has closed the device. The guard on computerSuspended stops a second
        /// Suspend from waiting again.
        /// </summary>
        private void OnPowerChange(object? s, PowerModeChangedEventArgs e) {
            if (e.Mode == PowerModes.Suspend) {
                if (!computerSuspended) {
                    computerSuspended = true;
                    if (IsLCDOpen()) {
                        Logging.Current.Info(DisplayTypeName + " : Computer going to sleep, stopping screen");
                        while (IsLCDOpen()) {
                            renderEvent.Reset();
                            renderEvent.WaitOne(200);
                        }
                    }
                }
            }
            else {
                // Any non-suspend mode after a suspend starts a 5 s force-reset window. The device
                // therefore stays closed while suspended and for 5 s after wake-up, then reopens
                // at once because GetForceResetStatus clears lastOpenAttempt.
                if (computerSuspended) {
                    if (Settings.Enabled) {
                        Logging.Current.Info(DisplayTypeName + " : Computer woke up, restoring screen in 5s");
                    }
                    ForceReset(5 * 1000);
                }
                computerSuspended = false;
            }
        }

        /// <summary>
        /// Starts a window in which every worker pass closes the device. The Max keeps a longer
        /// pending window: a 250 ms request after a 5000 ms one gives 5000 ms counted from now. The
        /// duration is cleared only when the window ends.
        /// </summary>
        protected void ForceReset(int duration = 5 * 1000) {
            forceResetDisconnectDuration = Math.Max(forceResetDisconnectDuration, duration);
            forceResetTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Each case sets the lightest action that makes the new value take effect. Enabled clears
        /// the open throttle. Flip only needs a redraw. Settings read at open time (ID, touch,
        /// rate, orientation, LEDs) force a 250 ms close and reopen. Partial draws and compression
        /// force a 2 s close and reopen. Shifts are applied to the live renderer.
        /// </summary>
        private void Settings_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(Settings.Enabled):
                    lastOpenAttempt = DateTime.MinValue;
                    Renderer?.MarkDirty();
                    break;
                case nameof(Settings.FlipDisplay):
                    Renderer?.MarkDirty();
                    break;
                case nameof(Settings.RequestedId):
                case nameof(Settings.EnableTouch):
                case nameof(Settings.RefreshRateLimit):
                case nameof(Settings.AttachToSpecificId):
                case nameof(Settings.HardwareLEDs):
                case nameof(Settings.Portrait):
                    ForceReset(250);
                    break;
                case nameof(Settings.EnablePartialDraws):
                    ForceReset(2000);
                    break;
                case nameof(Settings.EnableCompression):
                    ForceReset(2000);
                    break;
                case nameof(Settings.LeftRightShift):
                case nameof(Settings.TopBottomShift):
                    Renderer?.ApplyOffsets(this.Settings);
                    break;
            }
        }

        protected void SetDisplayWidth(int width) {
            DisplayWidth = width;
        }
        protected void SetDisplayHeight(int height) {
            DisplayHeight = height;
        }

        public string? ModelName {
            get => _modelName; protected set {
                if (String.Equals(_modelName, value, StringComparison.Ordinal))
                    return;
                _modelName = value;
                OnPropertyChanged(nameof(ModelName));
            }
        }

        public string? ConnectedId {
            get => _connectedId; protected set {

                if (String.Equals(_connectedId, value, StringComparison.Ordinal))
                    return;
                _connectedId = value;
                OnPropertyChanged(nameof(ConnectedId));
            }
        }

        public int DisplayHeight {
            get => _displayHeight; private set {
                if (_displayHeight == value)
                    return;
                _displayHeight = value;
                OnPropertyChanged(nameof(DisplayHeight));
            }
        }
        public string DisplayTypeName { get; }

        public int DisplayWidth {
            get => _displayWidth; private set {
                if (_displayWidth == value)
                    return;
                _displayWidth = value;
                OnPropertyChanged(nameof(DisplayWidth));
            }
        }

        public bool Exiting {
            get => _exiting; private set {
                if (_exiting == value)
                    return;
                _exiting = value;
                OnPropertyChanged(nameof(Exiting));
            }
        }

        internal BitmapDisplaySettings Settings { get; }

        /// <summary>
        /// Setting Exiting and then signaling resetEvent wakes a worker blocked in WaitOne. The
        /// loop condition then fails, and the worker runs CloseAll before the join returns. The
        /// device is therefore closed before the event handlers are removed.
        /// </summary>
        public virtual void Dispose() {
            var stopWatch = Stopwatch.StartNew();

            Exiting = true;
            if (refreshThread != null) {
                var joinWatch = Stopwatch.StartNew();
                resetEvent.Set();
                refreshThread?.Join();
                Logging.Current.Debug($"{DisplayTypeName} display Dispose: render thread join {joinWatch.ElapsedMilliseconds}ms");
            }

            USBChangeDetectorService.DevicesChanged -= USBChangeDetectorService_DevicesChanged;
            Settings.PropertyChanged -= Settings_PropertyChanged;
            Settings.ScreenMargin.PropertyChanged -= ScreenMargin_PropertyChanged;
            Settings.ActionTriggered -= Settings_ActionTriggered;
            Settings.OverlayActionTriggered -= Settings_OverlayActionTriggered;
            Settings.SplitActionTriggered -= Settings_SplitActionTriggered;
            SystemEvents.PowerModeChanged -= OnPowerChange;
            SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
            Logging.Current.Debug($"{DisplayTypeName} display Dispose: total {stopWatch.ElapsedMilliseconds}ms");
        }

        public void ForceDashReload() {
            Renderer?.ForceDashReload();
        }
        public void ForceDashReloadFromName(string dashCode) {
            Renderer?.ForceDashReloadFromName(dashCode);
        }

        /// <summary>
        /// Creates the render thread only when the display is enabled and no thread is running. The
        /// Set runs on every call, so each call requests one more render pass. A thread that exits
        /// (disabled, disposed or crashed) clears refreshThread in its finally block, so a later
        /// call can start a new one.
        /// </summary>
        public void StartRefresh() {
            if (this.Settings.Enabled && refreshThread == null) {
                refreshThread = new Thread(Worker) {
                    Name = DisplayTypeName + "RenderThread",
                    Priority = ThreadPriority.AboveNormal
                };
                refreshThread.Start();
            }
            resetEvent.Set();
        }

        protected void CloseRenderer() {
            Renderer?.Dispose();
            Renderer = null;
        }
        /// <summary>
        /// Split orientation applies only while running data is shown and SplitScreen is on. Idle
        /// dashboards always render unsplit. Portrait selects a vertical split with the primary
        /// split at top or bottom; landscape selects a horizontal split with the primary split at
        /// left or right.
        /// </summary>
        protected void CreateRenderer(GameData data) {
            SplitOrientation splitOrientation = SplitOrientation.NoSplit;
            if (!MustShowRunningData(data)) {
                splitOrientation = SplitOrientation.NoSplit;
            }
            else if (Settings.SplitScreen) {
                if (Settings.PrimarySplitTopLeft) {
                    splitOrientation = isPortrait ? SplitOrientation.VerticalPrimaryTop : SplitOrientation.HorizontalPrimaryLeft;
                }
                else {
                    splitOrientation = isPortrait ? SplitOrientation.VerticalPrimaryBottom : SplitOrientation.HorizontalPrimaryRight;
                }
            }

            // The composer is built once with the canvas size in the orientation the renderer
            // works in. In landscape the first two arguments are width then height. In portrait
            // they are swapped, so for an 800x480 display they are 480 then 800, which matches the
            // source size that SendPicture later rotates by 90°. Split colour and size are
            // reapplied on every pass.
            if (Renderer == null) {
                var renderWidth = DisplayHeight;
                var renderHeight = DisplayWidth;
                if (isPortrait) {
                    renderWidth = DisplayWidth;
                    renderHeight = DisplayHeight;
                }
                Renderer = new BitmapDisplayRendererComposer(this, renderHeight, renderWidth, splitOrientation, Settings.PrimarySplitSize, Settings);
            }
            Renderer.SetSplitLineColor(this.Settings.SplitLineColor);
            Renderer.SetSplitSize(splitOrientation, Settings.PrimarySplitSize);
        }

        /// <summary>
        /// Requires CreateRenderer to have run first, because Renderer is dereferenced with !. The
        /// chosen primary dashboard is stored for GetEffectiveTouchMode. The status is set to
        /// Connected or IdleDash to match the dashboard chosen. The split dashboard is sent to the
        /// secondary target whenever one is set, even when no split is active.
        /// </summary>
        protected void LoadCurrentDash(GameData data) {
            var gameName = data.GameName;
            GraphicalDashItem? currentDash;
            if (MustShowRunningData(data)) {
                currentDash = Settings.CurrentDashboard.DashboardEx;
                Settings.Status = Status.Connected;
            }
            else {
                currentDash = Settings.CurrentIdleDashboard.DashboardEx;
                Settings.Status = Status.IdleDash;
            }
            currentTouchDashboard = currentDash;

            if (currentDash != null) {
                Renderer!.DisplayDashboard(currentDash, RenderTarget.PrimarySplit);
            }
            var secondaryDash = Settings.SplitDashboard.DashboardEx;
            if (secondaryDash != null) {
                Renderer!.DisplayDashboard(secondaryDash, RenderTarget.SecondarySplit);
            }
        }

        /// <summary>
        /// A null GameData counts as "not running", so the choice then depends only on whether the
        /// idle dashboard is enabled.
        /// </summary>
        private bool MustShowRunningData(GameData data) {
            return (data?.GameRunning == true || !UseIdleDashboard());
        }

        internal virtual double PixelRatio() {
            return Settings.RenderPixelRatio;
        }

        /// <summary>
        /// Shutdown commands (LEDs off, clear, brightness 0) are best effort: their exceptions are
        /// swallowed so CloseDisplay and CloseRenderer still run. The resets at the end make the
        /// next pass resend brightness and LED data and retry opening without the 5 s wait.
        /// </summary>
        private void CloseAll() {
            var closeStopWatch = Stopwatch.StartNew();
            var deviceCommandElapsedMilliseconds = 0L;

            if (IsLCDOpen()) {
                var deviceCommandStopWatch = Stopwatch.StartNew();
                try {
                    if (Settings.HasLeds) {
                        SendLeds(new Color[0], true);
                    }
                    ClearScreen();
                    SetBrightness(0);
                }
                catch { }
                deviceCommandElapsedMilliseconds = deviceCommandStopWatch.ElapsedMilliseconds;
            }

            var closeDisplayStopWatch = Stopwatch.StartNew();
            try {
                CloseDisplay();
            }
            finally {
                Logging.Current.Debug($"{DisplayTypeName} display CloseAll: shutdown commands {deviceCommandElapsedMilliseconds}ms, close display {closeDisplayStopWatch.ElapsedMilliseconds}ms");
            }

            var closeRendererStopWatch = Stopwatch.StartNew();
            try {
                CloseRenderer();
            }
            finally {
                Logging.Current.Debug($"{DisplayTypeName} display CloseAll: close renderer {closeRendererStopWatch.ElapsedMilliseconds}ms, total {closeStopWatch.ElapsedMilliseconds}ms");
            }
            lastBrightness = -1;
            lastOpenAttempt = DateTime.MinValue;
            lastDeviceCount = -1;
            lastExternalLedsControllerData = new Color[0];
            ModelName = null;

        }
        private readonly int touchDebounce;
        const double PERIOD_BASED_FRAME_TIMING_TOLERANCE = 0.9;
        private DateTime lastTouch;
        private GraphicalDashItem? currentTouchDashboard;
        private int dashboardSelectionChangeInProgress;
        private DateTime lastDataSent;

        /// <summary>
        /// Frame pacing works like this: with RefreshRateLimit 30, a frame may go out once at least
        /// 1000/30 × 0.9 = 30 ms have passed since the last sent frame. A limit of 0 disables the
        /// gate. A frame is also forced after more than 1 s without a send, so the device keeps
        /// receiving data. Inside the gate, a bitmap is sent only if the browser output is dirty or
        /// a render is forced.
        /// </summary>
        private unsafe void SendPicture() {
            try {
                var newRenderTicks = StopWatch.Elapsed.TotalMilliseconds;


                var forceRender = (DateTime.UtcNow - lastDataSent).TotalMilliseconds > 1000;
                if ((Settings.RefreshRateLimit == 0 || (newRenderTicks - oldRenderTicks) >= (1000.0 / Settings.RefreshRateLimit) * PERIOD_BASED_FRAME_TIMING_TOLERANCE)
                    || forceRender
                    || ForceRender()) {
                    if (Renderer?.BrowserIsDirty() == true || forceRender || Settings.ForceRender || ForceRender()) {
                        byte[]? bmp = Renderer?.BrowserBitmap();
                        // Dithering writes into a separate buffer of display size at 4 bytes per
                        // pixel. In portrait the source is laid out with height and width swapped,
                        // matching the composer canvas. Any later rotation then reads the dithered
                        // buffer.
                        if (Settings.EnableDithering) {
                            AllocateDitherBitmap();
                            fixed (byte* src = bmp) {
                                fixed (byte* dst = ditherBitmap) {
                                    if (isPortrait) {
                                        Dither.makeDitherBayerRgb15bpp(src, dst, DisplayHeight, DisplayWidth);
                                    }
                                    else {
                                        Dither.makeDitherBayerRgb15bpp(src, dst, DisplayWidth, DisplayHeight);
                                    }

                                }
                            }
                            bmp = ditherBitmap;
                        }
                        lastDataSent = DateTime.UtcNow;
                        oldRenderTicks = newRenderTicks;

                        // In portrait, the renderer output (DisplayHeight wide, DisplayWidth tall)
                        // is rotated by 90° into a buffer with the device's own dimensions before
                        // it is sent.
                        if (isPortrait) {
                            AllocateRotationBitmap();
                            fixed (byte* target = rotatedBitmap) {
                                fixed (byte* source = bmp) {
                                    RotateARGB((IntPtr)source, DisplayHeight, DisplayWidth, (IntPtr)target, 90);
                                }
                            }
                            NotifyRenderedFrame(rotatedBitmap!, DisplayWidth, DisplayHeight);
                            SendBitmap(rotatedBitmap!, DisplayWidth, DisplayHeight, Settings.FlipDisplay);
                        }
                        else {
                            NotifyRenderedFrame(bmp!, DisplayWidth, DisplayHeight);
                            SendBitmap(bmp!, DisplayWidth, DisplayHeight, Settings.FlipDisplay);
                        }
                    }
                    // Updated on every pass that gets through the pacing gate, including passes
                    // where nothing was dirty. The figure therefore counts accepted requests, not
                    // frames sent.
                    var now = StopWatch.Elapsed.TotalMilliseconds;
                    Settings.EffectiveRequestsFPS = Math.Round(1000 / EffectiveRequestsFps.CalcAverageTick(now - oldRequestFpsTicks), 1);
                    oldRequestFpsTicks = now;
                }
            }
            catch (PipeServerBaseRemoteServiceLostException) {
                Logging.Current.Info($"{DisplayTypeName} remote process has exited.");
            }
            catch (Exception e) {
                Logging.Current.Error(e.ToString());
                CloseRenderer();
                CloseDisplay();
                lastDeviceCount = -1;
            }
        }

        private void NotifyRenderedFrame(byte[] bitmap, int width, int height) {
            try {
                RenderedFrameAvailable?.Invoke(this, new RenderedFrameEventArgs(bitmap, width, height));
            }
            catch (Exception e) {
                Logging.Current.Error($"{DisplayTypeName} rendered buffer debugger failed: {e}");
            }
        }

        internal void NotifyCefPrimaryFrame(byte[] bitmap, int width, int height) {
            try {
                CefPrimaryFrameAvailable?.Invoke(this, new RenderedFrameEventArgs(bitmap, width, height));
            }
            catch (Exception e) {
                Logging.Current.Error($"{DisplayTypeName} CEF buffer debugger failed: {e}");
            }
        }

        /// <summary>
        /// The buffer is reallocated only when the display size changes, so steady-state frames
        /// reuse it. It is filled only by RotateARGB before each use.
        /// </summary>
        private void AllocateRotationBitmap() {
            int expected = DisplayWidth * DisplayHeight * 4;
            if (rotatedBitmap == null || rotatedBitmap.Length != expected) {
                rotatedBitmap = new byte[expected];
            }
        }

        /// <summary>
        /// Allocated filled with 255, so bytes the dither routine leaves untouched stay at 255. It
        /// is reallocated only on a size change.
        /// </summary>
        private void AllocateDitherBitmap() {
            int expected = DisplayWidth * DisplayHeight * 4;
            if (ditherBitmap == null || ditherBitmap.Length != expected) {
                ditherBitmap = InitByteArray(255, expected);
            }
        }
        byte[]? rotatedBitmap;
        byte[]? ditherBitmap;
        int ledsUpdateCount = 0;
        DateTime lastBrightnessSet;

        /// <summary>
        /// Pins the new array so its address stays fixed while the C runtime memset fills every
        /// byte with fillWith. The handle is then freed.
        /// </summary>
        public static byte[] InitByteArray(byte fillWith, int size) {
            byte[] buffer = new byte[size];
            GCHandle pinnedArray = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            BitmapDisplayBase.MemSet(pinnedArray.AddrOfPinnedObject(), fillWith, buffer.Length);
            pinnedArray.Free();
            return buffer;
        }

        /// <summary>
        /// A native routine in the bundled maths library. It takes raw pointers, so callers must
        /// keep both buffers pinned (SendPicture uses fixed) for the length of the call.
        /// </summary>
        [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "RotateARGB", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RotateARGB(IntPtr sourcePointer, int sourceWidth, int sourceHeight, IntPtr target, int rotationAngle);

        [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MemSet(IntPtr dest, int c, int count);


        private string? _friendlyName;
        private DateTime _lastOpenAttempt;
        private bool _computerSuspended;
        private DateTime _forceResetTime;
        protected abstract BitmapTouchPoint[]? GetTouchPoints();
        /// <summary>
        /// The default does nothing, so displays without LEDs need no override. CloseAll calls it
        /// with an empty array and force set to turn LEDs off.
        /// </summary>
        protected virtual void SendLeds(Color[] colors, bool force = false) {

        }

        /// <summary>
        /// The on-device LED driver path sends its result on every pass, using an empty array when
        /// there is none. The external controller path sends only changed data, and only every
        /// LedsUpdateDivisor-th change. With divisor 3, the first and second changes are skipped
        /// and the third is sent once the counter wraps to 0. A divisor of 1 or less sends every
        /// change.
        /// </summary>
        private void SendLedsInternal() {
            if ((Settings.HasLeds) && (Settings.LedsDriver != null)) {
                var result = Settings.LedsDriver.GetResult();
                SendLeds(result ?? new Color[0]);
            }
            else if (Settings.ExternalLedsControllerData != null) {
                if (!lastExternalLedsControllerData.SequenceEqual(Settings.ExternalLedsControllerData ?? new Color[0])) {
                    ledsUpdateCount++;
                    if (ledsUpdateCount >= Settings.LedsUpdateDivisor)
                        ledsUpdateCount = 0;
                    if (ledsUpdateCount == 0) {
                        SendLeds(Settings.ExternalLedsControllerData);
                        // Updated only when a frame is actually sent, so a skipped change is still
                        // compared against the last data that reached the device.
                        lastExternalLedsControllerData = Settings.ExternalLedsControllerData ?? new Color[0];
                    }
                }
            }
        }

        /// <summary>
        /// Sends when the value changes, and otherwise resends at most every 2 s, so a device that
        /// lost its setting gets it back.
        /// </summary>
        private void SetBrightnessInternal(int brightness) {
            if (brightness != lastBrightness || (DateTime.Now - lastBrightnessSet).TotalSeconds > 2) {
                SetBrightness(brightness);
                lastBrightness = brightness;
                lastBrightnessSet = DateTime.Now;
            }
        }

        protected abstract void ClearScreen();
        protected abstract void CloseDisplay();
        protected abstract bool IsLCDOpen();
        protected abstract void OpenDisplay();
        protected abstract void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay);
        protected abstract void SetBrightness(int brightness);
        /// <summary>
        /// Clears both open throttles so a newly attached or removed device is tried on the next
        /// pass.
        /// </summary>
        private void USBChangeDetectorService_DevicesChanged(object? sender, EventArgs e) {
            this.ResetConnectionAttempt();
        }

        protected void ResetConnectionAttempt() {
            lastOpenAttempt = DateTime.MinValue;
            lastDeviceCount = -1;
        }

        /// <summary>
        /// Touch points are read from the device only when touch is enabled in settings. Overrides
        /// can change where the points come from.
        /// </summary>
        protected virtual void ProcessTouch() {
            if (Settings.EnableTouch) {
                ProcessTouch(GetTouchPoints());
            }
        }

        public virtual TouchMode? ForcedTouchMode => null;
        public virtual bool EnableTouchTraces => false;

        /// <summary>
        /// Null points are dropped, and each remaining point is mapped from device coordinates into
        /// renderer coordinates. Simplified mode sends only the first active point as a tap and
        /// ignores further taps for 300 ms. Regular mode passes every point, in any state, to the
        /// renderer. Any other mode ignores touch.
        /// </summary>
        protected void ProcessTouch(BitmapTouchPoint[]? points) {
            var validPoints = (points ?? Array.Empty<BitmapTouchPoint>()).Where(p => p != null).Select(ProcessCoordinates).ToArray();
            switch (ForcedTouchMode ?? GetEffectiveTouchMode()) {
                case TouchMode.Simplified:
                    AddTouchTraces(validPoints);
                    var firstPoint = validPoints.FirstOrDefault(IsActiveTouchPoint);
                    if (firstPoint != null && Settings.EnableTouch && (DateTime.Now - lastTouch).TotalMilliseconds > 300) {
                        Renderer?.ProcessSimpleTouch(firstPoint.Point);
                        lastTouch = DateTime.Now;
                    }
                    break;
                case TouchMode.Regular:
                    AddTouchTraces(validPoints);
                    Renderer?.SetTouchPoints(validPoints);
                    break;
            }
        }

        /// <summary>
        /// Draws a trace for each active point. Status is refreshed for IDs 0 and 1 only, so their
        /// indicators turn off when those contacts end.
        /// </summary>
        private void AddTouchTraces(BitmapTouchPoint[] points) {
            if (!EnableTouchTraces) {
                return;
            }
            var activePoints = points.Where(IsActiveTouchPoint).ToArray();
            foreach (var point in activePoints) {
                Renderer?.AddTouchTrace(point.Point, GetTouchTraceColor(point.Id));
            }
            for (var id = 0; id < 2; id++) {
                Renderer?.SetTouchTraceStatus(id, activePoints.Any(point => point.Id == id), GetTouchTraceColor(id));
            }
        }

        /// <summary>
        /// Only Started and Moved count as active, so end or other states never trigger a tap or a
        /// trace.
        /// </summary>
        private static bool IsActiveTouchPoint(BitmapTouchPoint? point) {
            return point != null && (point.State == BitmapTouchPointState.Started || point.State == BitmapTouchPointState.Moved);
        }

        /// <summary>
        /// In auto mode, the current dashboard's preference wins when it is Simple or Advanced. A
        /// missing dashboard, missing metadata or any other preference falls back to the configured
        /// TouchMode.
        /// </summary>
        private TouchMode GetEffectiveTouchMode() {
            if (Settings.TouchModeAuto) {
                switch (currentTouchDashboard?.Metadata?.PreferredTouchMode) {
                    case DashboardPreferredTouchMode.Simple:
                        return TouchMode.Simplified;
                    case DashboardPreferredTouchMode.Advanced:
                        return TouchMode.Regular;
                }
            }
            return Settings.TouchMode;
        }

        /// <summary>
        /// The point is flipped first and rotated second, which reverses the order in which
        /// SendPicture rotates and the device then applies the flip.
        /// </summary>
        private Point ProcessCoordinates(Point? point) {
            var actualPoint = point!.Value;
            if (Settings.FlipDisplay) {
                actualPoint = FlipPoint(actualPoint);
            }
            if (isPortrait) {
                actualPoint = RotatePoint(actualPoint);
            }
            return actualPoint;
        }

        private BitmapTouchPoint ProcessCoordinates(BitmapTouchPoint point) {
            return new BitmapTouchPoint(point.Id, ProcessCoordinates(point.Point), point.State, point.Pressure);
        }

        /// <summary>
        /// IDs wrap over the eight-entry palette: ID 9 gives index 9 % 8 = 1.
        /// </summary>
        private static string GetTouchTraceColor(int id) {
            var colors = new[] { "#ff3b30", "#34c759", "#0a84ff", "#ffcc00", "#bf5af2", "#ff9f0a", "#64d2ff", "#ff2d55" };
            return colors[Math.Abs(id) % colors.Length];
        }

        /// <summary>
        /// Mirrors both axes within the device bounds. On an 800x480 display, (0,0) maps to
        /// (799,479).
        /// </summary>
        private Point FlipPoint(Point point) {
            return new Point(this.DisplayWidth - 1 - point.X, this.DisplayHeight - 1 - point.Y);
        }

        /// <summary>
        /// Maps a device point into the rotated renderer canvas. With DisplayWidth 800, (10,20)
        /// becomes (20,790).
        /// </summary>
        private Point RotatePoint(Point point) {
            return new Point(point.Y, this.DisplayWidth - point.X);
        }

        /// <summary>
        /// Both the feature flag and the idle-mode master switch must be set. The same rule holds
        /// for UseIdleDashboard.
        /// </summary>
        private bool DisableWhenNotPlaying() {
            return Settings.DisableWhenNotPlaying && Settings.UseIdleMode;
        }

        private bool UseIdleDashboard() {
            return Settings.UseIdleDashboard && Settings.UseIdleMode;
        }
        public virtual bool LimitAutoReconnects => true;
        public Stopwatch StopWatch { get; }

        public string? SiblingDeviceHardwareId {
            get => _siblingDeviceHardwareId;
            internal set {
                if (string.Equals(_siblingDeviceHardwareId, value, StringComparison.Ordinal)) {
                    return;
                }

                _siblingDeviceHardwareId = value;
                OnPropertyChanged(nameof(SiblingDeviceHardwareId));
            }
        }

        public SimHub.Plugins.Devices.DeviceInstance? OwnerDevice {
            get => _ownerDevice;
            internal set {
                if (Equals(_ownerDevice, value)) {
                    return;
                }

                _ownerDevice = value;
                OnPropertyChanged(nameof(OwnerDevice));
            }
        }

        bool isPortrait;
        private Thread? refreshThread;
        private bool idleState;
        private bool wasForceReset;
        private int forceResetDisconnectDuration;
        private double oldFpsTicks;
        private double oldRequestFpsTicks;
        private double oldRenderTicks;
        private string? _siblingDeviceHardwareId;
        private string? _modelName;
        private string? _connectedId;
        private int _displayHeight;
        private int _displayWidth;
        private bool _exiting;
        private SimHub.Plugins.Devices.DeviceInstance? _ownerDevice;

        /// <summary>
        /// Each pass runs in priority order. A disabled display or an active force-reset window
        /// closes everything and reports Disconnected. Next comes the idle-off case: only LEDs are
        /// sent. After that, opening: at most every 5 s, and only while lastDeviceCount allows it.
        /// Last comes normal rendering. Errors inside a pass close everything but keep the loop
        /// alive. The loop ends when Exiting is set or the display is disabled, and the final
        /// CloseAll releases the device.
        /// </summary>
        private void Worker() {
            try {

                while (!Exiting && Settings.Enabled) {
                    this.resetEvent.WaitOne();

                    if (!Settings.Enabled || GetForceResetStatus()) {
                        idleState = false;
                        CloseAll();
                        Settings.Status = Status.Disconnected;
                        renderEvent.Set();
                        continue;
                    }

                    try {

                        // idleState becomes true only after the branch below has blanked the
                        // screen and closed the renderer. After that, idle passes take this cheap
                        // path, which keeps the device open for LEDs but renders nothing.
                        if (DisableWhenNotPlaying() && PluginManager.Instance?.LastData?.GameRunning != true && idleState) {
                            Settings.Status = Status.IdleOff;
                            if (IsLCDOpen()) {
                                SendLedsInternal();
                                NoPicture();
                            }
                        }
                        else {


                            if (!IsLCDOpen()) {
                                lastExternalLedsControllerData = new Color[0];
                                if (Settings.Status != Status.SearchingDevice && Settings.Status != Status.NotFound) {
                                    Settings.Status = Status.SearchingDevice;
                                }
                                // Orientation is fixed when the device is opened; changing
                                // Portrait forces a reset so the device is reopened.
                                // lastDeviceCount becomes 0 after every attempt, whether or not it
                                // succeeded, so with LimitAutoReconnects another attempt needs a
                                // USB change or a reset first.
                                if ((DateTime.Now - lastOpenAttempt).TotalSeconds > 5 && (!LimitAutoReconnects || lastDeviceCount == -1)) {
                                    lastOpenAttempt = DateTime.Now;
                                    isPortrait = Settings.Portrait && !Settings.IsFixedOrientationLegacy;
                                    OpenDisplay();
                                    if (IsLCDOpen()) {
                                        ClearScreen();
                                        SetBrightnessInternal(Settings.Brightness);
                                    }
                                    else {
                                        Settings.Status = Status.NotFound;
                                    }
                                    lastDeviceCount = 0;
                                }
                                renderEvent.Set();
                                // After an open attempt the pass ends, so the renderer is created
                                // only on the next signal, once the device has been confirmed
                                // open.
                                continue; //don't try to reopen Renderer
                            }

                            if (IsLCDOpen()) {
                                SendLedsInternal();
                                // When entering idle-off, brightness is set to 0 and, if the
                                // renderer can still draw, contrast is reset and the screen
                                // cleared before the renderer is closed.
                                if (DisableWhenNotPlaying() && PluginManager.Instance?.LastData?.GameRunning != true) {
                                    SetBrightnessInternal(0);
                                    if (Renderer?.BrowserReady() == true) {
                                        Renderer?.SetContrast(1);
                                        ClearScreen(); //clear display with renderer still open
                                    }
                                    CloseRenderer();
                                    Settings.Status = Status.IdleOff;
                                    idleState = true;
                                    NoPicture();
                                    renderEvent.Set();
                                    continue;
                                }
                                idleState = false;
                                GameReaderCommon.GameData data = PluginManager.Instance.LastData;
                                CreateRenderer(data);
                                var pictureDrawn = false;

                                // Until the browser is ready, only brightness is sent and
                                // NoPicture runs. Touch and frames are processed only when a
                                // bitmap exists and the device is still open.
                                if (Renderer.BrowserReady()) {
                                    Renderer.KeepVideoAlive();
                                    if (Settings.Status != Status.IdleDash && Settings.Status != Status.Connected)
                                        Settings.Status = Status.Connected;
                                    Renderer.SetContrast(Settings.Contrast / 100.0);
                                    Renderer.SetOverlay(Settings.UseOverlayDashboard ? Settings.CurrentOverlayDashboard.DashboardEx?.GetLocalAdress(true) : null, RenderTarget.PrimarySplit);
                                    if (Settings.UseVirtualBrightness) {
                                        // Virtual brightness scales rendering by the preset's
                                        // fraction of the maximum. With brightness 50 and a
                                        // maximum of 100, the factor is 0.5. The hardware
                                        // brightness is still sent as well.
                                        Renderer.SetBrightness((double)Settings.BrightnessPreset.Brightness / Settings.MaxBrightness);
                                    }
                                    LoadCurrentDash(data);
                                    SetBrightnessInternal(Settings.BrightnessPreset.Brightness);
                                    if (Renderer?.BrowserBitmap() != null && IsLCDOpen()) {
                                        ProcessTouch();
                                        SendPicture();
                                        pictureDrawn = true;
                                    }
                                }
                                else {
                                    SetBrightnessInternal(Settings.BrightnessPreset.Brightness);
                                }
                                if (!pictureDrawn) {
                                    NoPicture();
                                }
                            }
                        }
                    }
                    catch (Exception e) {
                        Logging.Current.Error(DisplayTypeName + " error " + e.ToString());
                        CloseAll();
                    }

                    renderEvent.Set();
                }
                CloseAll();
            }
            catch (BitmapDisplayProxyException e) {
                // Exit code 80 is not logged. Instead it starts a 30 s force-reset window, so a
                // thread started again by StartRefresh keeps the device closed for that long.
                if (e.ExitCode == 80) {
                    forceResetTime = DateTime.UtcNow;
                    forceResetDisconnectDuration = 30_000;
                }
                else {
                    Logging.Current.Error(DisplayTypeName + " error " + e.ToString());
                }
            }
            catch (PipeServerBaseRemoteServiceLostException) {
                Logging.Current.Info(DisplayTypeName + " remote process has exited.");
            }
            catch (Exception e) {
                Logging.Current.Error(DisplayTypeName + " error " + e.ToString());
            }
            finally {
                // Clearing the thread reference in finally lets StartRefresh start a new render
                // thread after any exit, including a crash.
                refreshThread = null;
                Settings.Status = Status.Disconnected;
            }
        }

        /// <summary>
        /// Called when a pass ends without sending a frame: while idle, while the browser is not
        /// ready, or when no bitmap or open device was available.
        /// </summary>
        protected virtual void NoPicture() {

        }

        /// <summary>
        /// A reset is active while suspended or while inside the window set by ForceReset. On the
        /// first pass after the window ends, the open throttle and the duration are cleared, so the
        /// device reopens at once and the next ForceReset starts from its own duration.
        /// </summary>
        private bool GetForceResetStatus() {
            var forceReset = computerSuspended || (DateTime.UtcNow - forceResetTime).TotalMilliseconds < forceResetDisconnectDuration;
            if (wasForceReset && !forceReset) {
                lastOpenAttempt = DateTime.MinValue;
                this.forceResetDisconnectDuration = 0;
                wasForceReset = false;
            }
            if (forceReset) {
                wasForceReset = true;
            }
            return forceReset;
        }




        internal void ShowDebugger() {
            Renderer?.ShowDebugger(RenderTarget.PrimarySplit);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Lets derived classes raise change notifications for their own properties through the
        /// same event.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        protected void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
