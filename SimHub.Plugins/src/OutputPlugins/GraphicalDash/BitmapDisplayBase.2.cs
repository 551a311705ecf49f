/*
 * Drives a bitmap display device from one background render thread, with Worker running one pass
 * each time resetEvent is signalled. A pass either tears everything down (display disabled,
 * computer suspended, or a forced-reset window open), tries to open a closed device, or renders a
 * dashboard frame and sends it out together with LEDs, brightness and touch handling. Concrete
 * subclasses supply the hardware calls declared abstract at the end, while this base owns the
 * renderer, split orientation, frame-rate limiting, dithering and portrait rotation. Settings
 * changes, USB device changes and Windows power or session events only adjust timestamps and flags
 * that the worker reads on its next pass.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TaltaZa;
using SimHub.BitmapDisplay.Core;
using System.Drawing;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using System.Runtime.InteropServices;
using GameReaderCommon;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using TouchMode = SimHub.BitmapDisplay.Modes.TouchMode;
using DateTime = System.DateTime;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// The constructor subscribes to static SystemEvents and, conditionally, to
    /// USBChangeDetectorService, so Dispose must run to remove those handlers and stop the render
    /// thread.
    /// </summary>
    public abstract class BitmapDisplayBase : INotifyPropertyChanged
    {
        #region dllimport
        /// <summary>
        /// Native rotation used in SendPicture for portrait mode: it reads the landscape-sized
        /// renderer bitmap and writes a rotated copy into the target buffer, which the caller sizes
        /// for the device.
        /// </summary>
        [DllImport("SimHub.BitmapDisplay.Maths.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RotateARGB(IntPtr sourcePointer,
                                  int sourceWidth,
                                  int sourceHeight,
                                  IntPtr target,
                                  int rotationAngle);
        /// <summary>
        /// C runtime memset; only InitByteArray calls it, on a pinned array.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MemSet(IntPtr dest, int c, int count);
        #endregion

        #region Private vars
        /// <summary>
        /// Compared with BitmapDisplayProxyException.ExitCode in Worker; a match opens a 30-second
        /// forced-reset window instead of logging an error.
        /// </summary>
        private const int LicenseErrorExitCode = 80;
        private BitmapDisplayRendererComposer renderer;
        /// <summary>
        /// Null while no frame is being produced. CreateRenderer builds it lazily and CloseRenderer
        /// disposes and clears it, so callers use ?. except where Worker has just created it.
        /// </summary>
        private BitmapDisplayRendererComposer Renderer
        {
            get => renderer;
            set
            {
                if (Equals(renderer, value)) return;
                renderer = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Subclasses return true to bypass both the refresh-rate gate and the dirty check in
        /// SendPicture.
        /// </summary>
        public virtual bool ForceRender()
        {
            return false;
        }
        private string friendlyName;
        public string FriendlyName
        {
            get => friendlyName;
            set
            {
                if (string.Equals(friendlyName, value, StringComparison.Ordinal)) return;
                friendlyName = value;
                OnPropertyChanged();
            }
        }
        private DateTime lastOpenAttemptValue;
        /// <summary>
        /// Worker retries OpenDisplay only once more than 5 seconds have passed since this time;
        /// setting it to DateTime.MinValue makes the next pass eligible immediately.
        /// </summary>
        private DateTime lastOpenAttempt
        {
            get => lastOpenAttemptValue;
            set
            {
                if (DateTime.Equals(lastOpenAttemptValue, value)) return;
                lastOpenAttemptValue = value;
                OnPropertyChanged();
            }
        }
        private Thread refreshThread;
        private MovingAVG EffectiveFps = new MovingAVG();
        /// <summary>
        /// Averages the gaps between frame requests that pass the rate gate in SendPicture, giving
        /// Settings.EffectiveRequestsFPS.
        /// </summary>
        private MovingAVG EffectiveRequestsFps = new MovingAVG();
        /// <summary>
        /// -1 means no brightness has been sent yet, so the first SetBrightnessInternal call always
        /// forwards its value.
        /// </summary>
        private int lastBrightness = -1;
        /// <summary>
        /// -1 allows an open attempt when LimitAutoReconnects is on; each attempt sets it to 0, so
        /// retries wait until a USB change, CloseAll, ResetConnectionAttempt or a send error puts
        /// it back to -1.
        /// </summary>
        private int lastDeviceCount = -1;
        /// <summary>
        /// Starts signalled so Worker's first WaitOne passes at once; StartRefresh sets it once per
        /// requested pass and Dispose sets it so the thread wakes up and sees Exiting.
        /// </summary>
        AutoResetEvent resetEvent = new AutoResetEvent(true);
        /// <summary>
        /// Last external LED frame actually sent; Worker empties it whenever the display is closed,
        /// so the first data after reconnecting always counts as changed.
        /// </summary>
        private Color[] lastExternalLedsControllerData = [];
        /// <summary>
        /// Minimum gap in milliseconds between two reported touches in non-Regular touch modes.
        /// </summary>
        private readonly int touchDebounce;
        private DateTime lastTouch;
        #endregion

        private bool computerSuspendedValue;
        /// <summary>
        /// Set by suspend and session-ending events; while true, GetForceResetStatus reports a
        /// reset, so each worker pass keeps the device closed.
        /// </summary>
        private bool computerSuspended
        {
            get => computerSuspendedValue;
            set
            {
                if (computerSuspendedValue == value) return;
                computerSuspendedValue = value;
                OnPropertyChanged();
            }
        }
        private DateTime forceResetTimeValue; 
        /// <summary>
        /// Start of a window of forceResetDisconnectDuration milliseconds during which Worker keeps
        /// everything closed.
        /// </summary>
        private DateTime forceResetTime
        {
            get => forceResetTimeValue;
            set
            {
                if (DateTime.Equals(forceResetTimeValue, value)) return;
                forceResetTimeValue = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Worker sets this at the end of every pass; the suspend and shutdown handlers reset it
        /// and wait on it in 200 ms slices while polling IsLCDOpen, which blocks them until the
        /// worker has closed the device.
        /// </summary>
        private AutoResetEvent renderEvent = new AutoResetEvent(false);

        #region Constructor / Destructor
        /// <summary>
        /// StopWatch starts first because SendPicture measures frame timing from it. USB change
        /// events are subscribed only when LimitAutoReconnects is true, since only then does the
        /// worker wait for lastDeviceCount to be reset before trying to open again.
        /// </summary>
        public BitmapDisplayBase(int displayWidth, int displayHeight, string displayTypeName, BitmapDisplaySettings settings, int touchDebounce = 300)
        {
            StopWatch = new Stopwatch();
            StopWatch.Start();
            settings.BitmapDisplayInstance = this;
            DisplayWidth = displayWidth;
            DisplayHeight = displayHeight;
            this.touchDebounce = touchDebounce;
            DisplayTypeName = displayTypeName;
            Settings = settings; 
            Settings.PropertyChanged += Settings_PropertyChanged;
            Settings.ScreenMargin.PropertyChanged += ScreenMargin_PropertyChanged;
            if (LimitAutoReconnects)
            {
                USBChangeDetectorService.DevicesChanged += USBChangeDetectorService_DevicesChanged;
            }
            settings.ActionTriggered += Settings_ActionTriggered;
            settings.OverlayActionTriggered += Settings_OverlayActionTriggered;
            settings.SplitActionTriggered += Settings_SplitActionTriggered;
            SystemEvents.PowerModeChanged += OnPowerChange;
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
        }

        private void ScreenMargin_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Margin changes are applied to the live renderer directly, with no reconnect.
            Renderer?.ApplyOffsets(Settings);
        }

        private void Settings_OverlayActionTriggered(object sender, string e)
        {
            // Only the seven navigation actions go to the overlay; any other name is ignored.
            if (e is "ActionA" or "ActionB" or "ActionC" or "ActionD" or "NextScreen" or "PreviousScreen" or "FirstScreen")
            {
                Renderer?.TriggerOverlayAction(e);
            }
        }

        /// <summary>
        /// Navigation actions go to the primary render target. The two cycle actions replace the
        /// current dashboard with the playlist's next or previous entry, which requires
        /// CurrentDashboard to be a GraphicalDashItem. Unknown names do nothing.
        /// </summary>
        protected void Settings_ActionTriggered(object sender, string e)
        {
            switch (e)
            {
                case "ActionA":
                case "ActionB":
                case "ActionC":
                case "ActionD":
                case "NextScreen":
                case "PreviousScreen":
                case "FirstScreen":
                    this.Renderer?.TriggerAction(e);
                    break;
                case "CycleNextDash":
                    Settings.CurrentDashboard.DashboardEx = Settings.DashPlaylistManager.GetNextDash((GraphicalDashItem)Settings.CurrentDashboard);
                    break;
                case "CyclePreviousDash":
                    Settings.CurrentDashboard.DashboardEx = Settings.DashPlaylistManager.GetPreviousDash((GraphicalDashItem)Settings.CurrentDashboard);
                    break;
            }
        }
        private void Settings_SplitActionTriggered(object sender, string e)
        {
            // Same filter as the overlay handler, routed to the secondary split target.
            if (e is "ActionA" or "ActionB" or "ActionC" or "ActionD" or "NextScreen" or "PreviousScreen" or "FirstScreen")
            {
                Renderer?.TriggerAction(e, RenderTarget.SecondarySplit);
            }
        }

        /// <summary>
        /// Marks the computer as suspended so the worker's next pass closes everything, then blocks
        /// this event thread until the device reports closed. Only a later non-suspend power-mode
        /// event clears the flag again.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            computerSuspended = true;
            if (IsLCDOpen())
            {
                Logging.Current.Info($"{DisplayTypeName} : Computer going to shutdown, stopping screen");
                while (IsLCDOpen())
                {
                    // we wait a bit until the lcd is closed
                    renderEvent.Reset();
                    // Resetting first discards a signal left by an earlier pass, so each wait ends
                    // on a pass that finished later or after 200 ms.
                    renderEvent.WaitOne(200);
                }
            }
        }

        /// <summary>
        /// Any mode other than Suspend (Resume or StatusChange) counts as waking up, but only if a
        /// suspend or session end was recorded before.
        /// </summary>
        private void OnPowerChange(object s, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                default:
                    if (computerSuspended)
                    {
                        if (Settings.Enabled)
                        {
                            Logging.Current.Info($"{DisplayTypeName} : Computer woke up, restoring screen in 5s");
                        }
                        // we wait 5 seconds for drivers and hardware to wake up
                        ForceReset(5000);
                        computerSuspended = false;
                    }
                    break;
                case PowerModes.Suspend:
                    // The flag check prevents a second blocking wait if a suspend event arrives
                    // while already suspended.
                    if (!computerSuspended)
                    {
                        computerSuspended = true;
                        if (IsLCDOpen())
                        {
                            Logging.Current.Info($"{DisplayTypeName} : Computer going to sleep, stopping screen");
                            while (IsLCDOpen())
                            {
                                // we wait a bit until the lcd is closed
                                renderEvent.Reset();
                                renderEvent.WaitOne(200);
                            }
                        }
                    }
                    break;
            }
        }

        private int forceResetDisconnectDuration;
        /// <summary>
        /// Keeps the longest pending duration and restarts the window from now. Example:
        /// ForceReset(2000) at t=0, then ForceReset(250) at t=1000, keeps the device closed until
        /// t=3000. GetForceResetStatus sets the duration back to 0 once a window has ended.
        /// </summary>
        protected void ForceReset(int duration = 5000)
        {
            forceResetDisconnectDuration = Math.Max(forceResetDisconnectDuration,duration);
            forceResetTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Enabled clears the open timestamp so reopening is immediate. Flip only needs a redraw.
        /// Settings that change how the device is opened force a 250 ms reconnect, partial draws
        /// and compression a 2000 ms one, and pixel shifts are applied to the renderer. Other
        /// properties are ignored.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Settings.Enabled))
            {
                lastOpenAttempt = DateTime.MinValue;
                Renderer?.MarkDirty();
            } else if (e.PropertyName == nameof(Settings.FlipDisplay))
            {
                Renderer?.MarkDirty();
            } else if (e.PropertyName == nameof(Settings.RequestedId) ||
                e.PropertyName == nameof(Settings.EnableTouch) ||
                e.PropertyName == nameof(Settings.RefreshRateLimit) ||
                e.PropertyName == nameof(Settings.AttachToSpecificId) ||
                e.PropertyName == nameof(BitmapDisplaySettings.HardwareLEDs) ||
                e.PropertyName == nameof(Settings.Portrait))
            {
                ForceReset(250);
            } else if (e.PropertyName == nameof(Settings.EnablePartialDraws))
            {
                ForceReset(2000);
            } else if (e.PropertyName == nameof(Settings.EnableCompression))
            {
                ForceReset(2000);
            } else if (e.PropertyName == nameof(Settings.LeftRightShift) ||
                e.PropertyName == nameof(Settings.TopBottomShift))
            {
                Renderer?.ApplyOffsets(Settings);
            }
        }

        /// <summary>
        /// Lets subclasses correct the size after probing the device. An existing renderer keeps
        /// its old size, because CreateRenderer only builds one when Renderer is null.
        /// </summary>
        protected void SetDisplayWidth(int width)
        {
            DisplayWidth = width;
        }

        protected void SetDisplayHeight(int height)
        {
            DisplayHeight = height;
        }
        #endregion

        #region Public properties
        private string modelName;
        public string ModelName
        {
            get => modelName;
            protected set
            {
                if (string.Equals(modelName, value, StringComparison.Ordinal)) return;
                modelName = value;
                OnPropertyChanged();
            }
        }
        private string connectedId;
        public string ConnectedId
        {
            get => connectedId;
            protected set
            {
                if (string.Equals(connectedId, value, StringComparison.Ordinal)) return;
                connectedId = value;
                OnPropertyChanged();
            }
        }
        private int displayHeight;
        public int DisplayHeight
        {
            get => displayHeight;
            private set
            {
                if (displayHeight == value) return;
                displayHeight = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Used in log messages and as the render thread name prefix.
        /// </summary>
        public string DisplayTypeName { get; }
        private int displayWidth;
        public int DisplayWidth
        {
            get => displayWidth;
            private set
            {
                if (displayWidth == value) return;
                displayWidth = value;
                OnPropertyChanged();
            }
        }
        private bool exiting;
        /// <summary>
        /// Set only by Dispose; Worker's loop stops once it sees true.
        /// </summary>
        public bool Exiting
        {
            get => exiting;
            private set
            {
                if (exiting == value) return;
                exiting = value;
                OnPropertyChanged();
            }
        }
        internal BitmapDisplaySettings Settings { get; }
        #endregion


        #region Public methods
        /// <summary>
        /// Signalling resetEvent wakes the worker so it sees Exiting, leaves its loop and runs
        /// CloseAll; Join waits for that. Removing the USB handler is harmless even when it was
        /// never added.
        /// </summary>
        public virtual void Dispose()
        {
            Exiting = true;
            if (refreshThread != null)
            {
                resetEvent.Set();
                refreshThread?.Join();
            }
            USBChangeDetectorService.DevicesChanged -= USBChangeDetectorService_DevicesChanged;
            SystemEvents.PowerModeChanged -= OnPowerChange;
            SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
        }

        public void ForceDashReload()
        {
            Renderer?.ForceDashReload();
        }

        public void ForceDashReloadFromName(string dashCode)
        {
            Renderer?.ForceDashReloadFromName(dashCode);
        }

        /// <summary>
        /// Creates the render thread only when the display is enabled and none is running.
        /// resetEvent is set on every call, and each set allows one worker pass, so the caller must
        /// call this repeatedly to produce frames. Worker's finally clears refreshThread, so a
        /// later call can start a new thread.
        /// </summary>
        public void StartRefresh()
        {
            if (Settings.Enabled)
            {
                if (refreshThread == null)
                {
                    refreshThread = new Thread(Worker);
                    refreshThread.Name = DisplayTypeName + "RenderThread";
                    refreshThread.Priority = ThreadPriority.AboveNormal;
                    refreshThread.Start();
                }
            }
            resetEvent.Set();
        }
        #endregion

        #region Private methods
        protected void CloseRenderer()
        {
            Renderer?.Dispose();
            Renderer = null;
        }

        /// <summary>
        /// Orientation is NoSplit when the idle dashboard is shown or split screen is off.
        /// Otherwise, portrait uses Horizontal or HorizontalReverse and landscape uses Vertical or
        /// VericalReverse, depending on which side the primary split is on.
        /// </summary>
        protected void CreateRenderer(GameData data)
        {
            var orientation = SplitOrientation.NoSplit;
            if (!MustShowRunningData(data))
            {
                orientation = SplitOrientation.NoSplit;
            }
            else if (Settings.SplitScreen)
            {
                if (Settings.PrimarySplitTopLeft)
                {
                    orientation = isPortrait ? SplitOrientation.Horizontal : SplitOrientation.Vertical;
                }
                else
                {
                    orientation = isPortrait ? SplitOrientation.HorizontalReverse : SplitOrientation.VericalReverse;
                }
            }
            // The renderer works in logical orientation, so portrait swaps the sides: an 800x480
            // device gives a 480x800 renderer. It is built only once per open.
            if (Renderer == null)
            {
                var height = DisplayHeight;
                var width = DisplayWidth;
                if (isPortrait)
                {
                    height = DisplayWidth;
                    width = DisplayHeight;
                }
                Renderer = new BitmapDisplayRendererComposer(this, width, height, orientation, Settings.PrimarySplitSize, Settings);
            }
            // Split color and size are reapplied on every call, so setting changes take effect
            // without rebuilding the renderer.
            Renderer.SetSplitLineColor(Settings.SplitLineColor);
            Renderer.SetSplitSize(orientation, Settings.PrimarySplitSize);
        }

        /// <summary>
        /// Expects Renderer to exist, since Worker calls this right after CreateRenderer. It picks
        /// the running or idle dashboard and sets the matching status; the split dashboard is sent
        /// to the secondary target whenever one is set.
        /// </summary>
        protected void LoadCurrentDash(GameData data)
        {
            string game = data.GameName;

            GraphicalDashItem dash;
            if (MustShowRunningData(data))
            {
                dash = Settings.CurrentDashboard.DashboardEx;
                Settings.Status = Status.Connected;
            }
            else
            {
                dash = Settings.CurrentIdleDashboard.DashboardEx;
                Settings.Status = Status.IdleDash;
            }
            if (dash != null)
            {
                Renderer.DisplayDashboard(dash);
            }
            var splitDash = Settings.SplitDashboard.DashboardEx;
            if (splitDash != null)
            {
                Renderer.DisplayDashboard(splitDash, RenderTarget.SecondarySplit);
            }
        }

        /// <summary>
        /// Null data counts as no game running; with no idle dashboard in use, running data is
        /// always shown.
        /// </summary>
        private bool MustShowRunningData(GameData data)
        {
            return data?.GameRunning == true || !UseIdleDashboard();
        }

        internal virtual double PixelRatio()
        {
            return Settings.RenderPixelRatio;
        }
        /// <summary>
        /// While the device is open it blanks the LEDs (forced), clears the screen and sets
        /// brightness 0, and any error there is swallowed so teardown still finishes. The resets
        /// that follow make the next open start fresh: brightness is resent, an open attempt is
        /// allowed at once, and LimitAutoReconnects no longer blocks it.
        /// </summary>
        private void CloseAll()
        {
            if (IsLCDOpen())
            {
                try
                {
                    if (Settings.HasLeds)
                    {
                        SendLeds([], true);
                    }
                    ClearScreen();
                    SetBrightness(0);
                }
                catch
                {

                }
            }
            CloseDisplay();
            CloseRenderer();
            lastBrightness = -1;
            lastOpenAttempt = DateTime.MinValue;
            lastDeviceCount = -1;
            lastExternalLedsControllerData = [];
            ModelName = null;
        }

        /// <summary>
        /// Reused across frames and reallocated only when the display size changes.
        /// </summary>
        byte[] rotatedBitmap;
        byte[] ditherBitmap;
        int ledsUpdateCount;
        DateTime lastBrightnessSet;
        /// <summary>
        /// Two gates decide whether to send. The rate gate accepts a frame when no limit is set
        /// (0), when at least 90% of the frame period has passed (limit 30 gives 1000/30*0.9 = 30
        /// ms), or when nothing has been sent for over a second. The inner gate then needs a dirty
        /// browser, that same one-second refresh, or a forced render, so a static screen still gets
        /// one frame per second.
        /// </summary>
        private void SendPicture()
        {
            try
            {
                var frameTicks = StopWatch.Elapsed.TotalMilliseconds;
                bool forceRefresh = (DateTime.UtcNow - lastDataSent).TotalMilliseconds > 1000;
                // we do not give any feedback if limit frame rate is not ok.
                if ((Settings.RefreshRateLimit == 0 || frameTicks - oldRenderTicks >= 1000.00 / (Settings.RefreshRateLimit) * 0.9) || forceRefresh || ForceRender())
                {
                    if (Renderer?.BrowserIsDirty() == true || forceRefresh || Settings.ForceRender || ForceRender())
                    {
                        byte[] bmp = Renderer?.BrowserBitmap();
                        // In portrait the renderer bitmap is DisplayHeight pixels wide, so the
                        // dimensions are swapped. The dithered buffer replaces bmp, so rotation
                        // below works on the dithered image.
                        if (Settings.EnableDithering)
                        {
                            AllocateDitherBitmap();
                            unsafe
                            {
                                fixed (byte* pSourceBitmap = bmp)
                                {
                                    fixed (byte* pDitherBitmap = ditherBitmap)
                                    {
                                        if (!isPortrait)
                                        {
                                            Dither.makeDitherBayerRgb15bpp(
                                                pSourceBitmap, pDitherBitmap,
                                                DisplayWidth, DisplayHeight);
                                        }
                                        else
                                        {
                                            Dither.makeDitherBayerRgb15bpp(
                                                pSourceBitmap, pDitherBitmap,
                                                DisplayHeight, DisplayWidth);

                                        }
                                    }
                                }
                            }
                            bmp = ditherBitmap;
                        }
                        lastDataSent = DateTime.UtcNow;
                        // oldRenderTicks marks the last frame actually rendered, which is what the
                        // rate gate measures against.
                        oldRenderTicks = frameTicks;
                        // The landscape-sized renderer output is rotated by 90 degrees into a
                        // buffer in device dimensions before it is sent.
                        if (isPortrait)
                        {
                            AllocateRotationBitmap();
                            unsafe
                            {
                                fixed (byte* pRotatedBitmap = rotatedBitmap)
                                fixed (byte* pBitmap = bmp)
                                {
                                    RotateARGB(
                                        (IntPtr)pBitmap,
                                        DisplayHeight,
                                        DisplayWidth,
                                        (IntPtr)pRotatedBitmap,
                                        90);
                                }
                            }
                            SendBitmap(rotatedBitmap, DisplayWidth, DisplayHeight, Settings.FlipDisplay);
                        } 
                        else
                        {
                            SendBitmap(bmp, DisplayWidth, DisplayHeight, Settings.FlipDisplay);
                        }
                    }
                    var newFrameTicks = StopWatch.Elapsed.TotalMilliseconds;
                    // Updated whenever the rate gate passes, even if nothing was sent: 1000
                    // divided by the averaged gap in ms, rounded to one decimal, so an average of
                    // 40 ms gives 25.0.
                    Settings.EffectiveRequestsFPS = Math.Round(1000.00 / EffectiveRequestsFps.CalcAverageTick(newFrameTicks - oldRequestFpsTicks), 1);
                    oldRequestFpsTicks = newFrameTicks;
                }
            }
            catch (PipeServerBaseRemoteServiceLostException)
            {
                Logging.Current.Info($"{DisplayTypeName} remote process has exited.");
            }
            catch (Exception e)
            {
                // Other failures drop the renderer and device, and setting lastDeviceCount to -1
                // allows a reconnect even when LimitAutoReconnects is on.
                Logging.Current.Error(e.ToString());
                CloseRenderer();
                CloseDisplay();
                lastDeviceCount = -1;
            }
        }

        /// <summary>
        /// 4 bytes per pixel, so an 800x480 display needs 1,536,000 bytes.
        /// </summary>
        private void AllocateRotationBitmap()
        {
            var size = DisplayWidth * DisplayHeight * 4;
            if (rotatedBitmap == null || rotatedBitmap.Length != size)
            {
                rotatedBitmap = new byte[size];
            }
        }
        /// <summary>
        /// Same size rule as the rotation buffer; a new buffer starts with every byte at 0xFF.
        /// </summary>
        private void AllocateDitherBitmap()
        {
            var size = DisplayWidth * DisplayHeight * 4;
            if (ditherBitmap == null || ditherBitmap.Length != size)
            {
                ditherBitmap = InitByteArray(byte.MaxValue, size);
            }
        }
        /// <summary>
        /// Pins the array so its address cannot move during the native memset, then releases the
        /// pin before returning.
        /// </summary>
        public static byte[] InitByteArray(byte fillWith, int size)
        {
            var byteArray = new byte[size];
            var handle = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
            MemSet(handle.AddrOfPinnedObject(), fillWith, byteArray.Length);
            handle.Free();
            return byteArray;
        }


        /// <summary>
        /// Default does nothing; devices with LEDs override it. CloseAll passes an empty array with
        /// force set to blank them.
        /// </summary>
        protected virtual void SendLeds(Color[] colors, bool force = false)
        {
        }

        /// <summary>
        /// The built-in LED driver takes priority, and a null result is sent as an empty array.
        /// Otherwise external controller data is sent only when it differs from the last frame
        /// sent, and then only on every LedsUpdateDivisor-th differing pass: with divisor 3 the
        /// counter runs 1, 2, then wraps to 0 and sends. A divisor of 1 or less sends every change.
        /// </summary>
        private void SendLedsInternal()
        {
            if (Settings.HasLeds && Settings.LedsDriver != null)
            {
                var newColors = Settings.LedsDriver.GetResult() ?? [];
                SendLeds(newColors);
            }
            else if (Settings.ExternalLedsControllerData != null)
            {
                if (!Enumerable.SequenceEqual(lastExternalLedsControllerData, Settings.ExternalLedsControllerData ?? []))
                {
                    ledsUpdateCount += 1;
                    if (ledsUpdateCount >= Settings.LedsUpdateDivisor)
                    {
                        ledsUpdateCount = 0;
                    }
                    if (ledsUpdateCount == 0)
                    {
                        SendLeds(Settings.ExternalLedsControllerData);
                        lastExternalLedsControllerData = Settings.ExternalLedsControllerData ?? [];
                    }
                }
            }
        }

        /// <summary>
        /// Resends when the value changes or when more than 2 seconds have passed, so the device
        /// gets the current brightness at least about every 2 seconds.
        /// </summary>
        private void SetBrightnessInternal(int brightness)
        {
            if (brightness != lastBrightness || (DateTime.Now - lastBrightnessSet).TotalSeconds > 2)
            {
                SetBrightness(brightness);
                lastBrightness = brightness;
                lastBrightnessSet = DateTime.Now;
            }
        }

        /// <summary>
        /// Any USB device change allows an immediate reconnect attempt.
        /// </summary>
        private void USBChangeDetectorService_DevicesChanged(object sender, EventArgs e)
        {
            ResetConnectionAttempt();
        }
        protected void ResetConnectionAttempt()
        {
            lastOpenAttempt = DateTime.MinValue;
            lastDeviceCount = -1;
        }

        /// <summary>
        /// Polls the device once per rendered frame; a null point means no touch.
        /// </summary>
        protected virtual void ProcessTouch()
        {
            if (Settings.EnableTouch)
            {
                // we use and overrideable method
                var point = GetTouchPoint();
                ProcessTouch(point);
            }
        }

        /// <summary>
        /// A non-null value overrides Settings.TouchMode.
        /// </summary>
        public virtual TouchMode? ForcedTouchMode => null;
        public virtual bool EnableTouchTraces => false;


        /// <summary>
        /// Regular mode reports a press on every frame with a touch and a single release, at the
        /// last mapped point, when the touch ends. Other modes report only touch points, at most
        /// one per touchDebounce milliseconds (300 by default). Regular mode uses Renderer without
        /// a null check, so it must already exist.
        /// </summary>
        protected void ProcessTouch(Point? point)
        {
            if (point != null && EnableTouchTraces)
            {
                var location = ProcessCoordinates(point);
                this.Renderer?.AddTouchTrace(location);
            }
            if ((ForcedTouchMode ?? Settings.TouchMode) == TouchMode.Regular)
            {
                if (point != null)
                {
                    var location = ProcessCoordinates(point);
                    this.Renderer.SetPressed(location);
                    lastPoint = location;
                    pressed = true;
                }
                else
                {
                    if (pressed)
                    {
                        pressed = false;
                        this.Renderer.SetReleased(lastPoint);
                    }
                }
            }
            else
            {
                if (point != null && Settings.EnableTouch)
                {
                    if ((DateTime.Now - lastTouch).TotalMilliseconds > touchDebounce)
                    {
                        this.Renderer?.ProcessSimpleTouch(ProcessCoordinates(point));
                        lastTouch = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Flipping happens first, in device coordinates, then rotation into the portrait renderer
        /// space. Example on 800x480 with both on: (10,20) flips to (789,459) and rotates to
        /// (459,11).
        /// </summary>
        private Point ProcessCoordinates(Point? point)
        {
            var location = point.Value;

            if (Settings.FlipDisplay)
            {
                location = FlipPoint(location);
            }
            if (isPortrait)
            {
                location = RotatePoint(location);
            }
            return location;
        }

        private Point FlipPoint(Point point) => new(DisplayWidth - 1 - point.X, DisplayHeight - 1 - point.Y);

        private Point RotatePoint(Point point) => new(point.Y, this.DisplayWidth - point.X);

        /// <summary>
        /// Both settings must be on for the display to turn off when no game is running; the same
        /// holds for the idle dashboard below.
        /// </summary>
        private bool DisableWhenNotPlaying()
        {
            
            return Settings.DisableWhenNotPlaying && Settings.UseIdleMode;
        }

        private bool UseIdleDashboard()
        {
            return Settings.UseIdleDashboard && Settings.UseIdleMode;
        }

        string siblingDeviceHardwareId;
        public string SiblingDeviceHardwareId
        {
            get => siblingDeviceHardwareId;
            internal set
            {
                if (string.Equals(siblingDeviceHardwareId, value, StringComparison.Ordinal)) return;
                siblingDeviceHardwareId = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// When true, a failed open is not retried until lastDeviceCount goes back to -1; overrides
        /// returning false retry every 5 seconds.
        /// </summary>
        public virtual bool LimitAutoReconnects => true;
        /// <summary>
        /// Monotonic clock behind all frame timing in SendPicture.
        /// </summary>
        public Stopwatch StopWatch { get; }
        DeviceInstance ownerDevice;
        public DeviceInstance OwnerDevice 
        { 
            get => ownerDevice; 
            internal set
            {
                if (Equals(ownerDevice, value)) return;
                ownerDevice = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fixed just before each OpenDisplay call, so a Portrait change takes effect through the
        /// 250 ms reset it triggers; legacy fixed orientation turns it off.
        /// </summary>
        bool isPortrait;
        /// <summary>
        /// True once the open display was put into idle-off; while it stays true and no game runs,
        /// passes skip straight to the idle branch and never try to reopen the device.
        /// </summary>
        private bool idleState;

        /// <summary>
        /// Each pass first waits for resetEvent. When the loop ends because the display is disabled
        /// or exiting, CloseAll runs. Exceptions other than those caught inside a pass end the
        /// thread, and the finally block clears refreshThread so StartRefresh can start a new one.
        /// </summary>
        private void Worker()
        {
            try
            {
                while (!Exiting && Settings.Enabled)
                {
                    resetEvent.WaitOne();
                    // Disabled or inside a reset window: everything is closed each pass until the
                    // window ends.
                    if (!Settings.Enabled || GetForceResetStatus())
                    {
                        idleState = false;
                        CloseAll();
                        Settings.Status = Status.Disconnected;
                    }
                    else if (Settings.Enabled)
                    {
                        try
                        {
                            if (DisableWhenNotPlaying() && PluginManager.Instance?.LastData?.GameRunning != true && idleState)
                            {
                                Settings.Status = Status.IdleOff;
                                if (IsLCDOpen())
                                {
                                    SendLedsInternal();
                                    NoPicture();
                                }
                                renderEvent.Set();
                                continue;
                            }
                            if (!IsLCDOpen())
                            {
                                // we close any external connection (from sim connected hardware)
                                lastExternalLedsControllerData = [];
                                if (Settings.Status != Status.SearchingDevice && Settings.Status != Status.NotFound)
                                {
                                    Settings.Status = Status.SearchingDevice;
                                }
                                // Attempts are at most 5 seconds apart and, under
                                // LimitAutoReconnects, only while lastDeviceCount is -1. Setting
                                // it to 0 after the attempt means a failed search waits for a USB
                                // change or reset.
                                if ((DateTime.Now - lastOpenAttempt).TotalSeconds > 5 && (LimitAutoReconnects == false || lastDeviceCount == -1))
                                {
                                    lastOpenAttempt = DateTime.Now;
                                    isPortrait = Settings.Portrait && Settings.IsFixedOrientationLegacy == false;
                                    OpenDisplay();
                                    if (IsLCDOpen())
                                    {
                                        ClearScreen();
                                        SetBrightnessInternal(Settings.Brightness);
                                    }
                                    else
                                    {
                                        Settings.Status = Status.NotFound;
                                    }
                                    lastDeviceCount = 0;
                                }
                            }
                            else if (IsLCDOpen())
                            {
                                // handle leds here
                                SendLedsInternal();
                                // Idle-off with the device open: brightness 0, neutral contrast
                                // and a cleared screen if the browser is up, then the renderer is
                                // dropped to free CPU and memory until a game runs.
                                if (DisableWhenNotPlaying() && PluginManager.Instance?.LastData?.GameRunning != true)
                                {
                                    SetBrightnessInternal(0);
                                    //renderer and browser need to be closed to save cpu and memory
                                    if (Renderer?.BrowserReady() == true)
                                    {
                                        Renderer?.SetContrast(1);
                                        ClearScreen();
                                    }
                                    CloseRenderer();
                                    Settings.Status = Status.IdleOff;
                                    // we need to set this here instead of where data.GameRunning is reset,
                                    // in case we are just exiting the game from a disconnected state(okay, it is  kind of a corner case)
                                    idleState = true;
                                    NoPicture();
                                    renderEvent.Set();
                                    continue;
                                }
                                idleState = false;
                                // LastData may be null; MustShowRunningData treats that as no game
                                // running.
                                var data = PluginManager.Instance.LastData;
                                CreateRenderer(data);
                                var didSend = false;
                                if (Renderer.BrowserReady())
                                {
                                    Renderer.KeepVideoAlive();
                                    if (Settings.Status != Status.IdleDash && Settings.Status != Status.NotLicensed)
                                    {
                                        Settings.Status = Status.Connected;
                                    }
                                    {
                                        Renderer.SetContrast(Settings.Contrast / 100.0);
                                    }
                                    Renderer.SetOverlay(Settings.UseOverlayDashboard ? Settings.CurrentOverlayDashboard.DashboardEx?.GetLocalAdress(true) : null);
                                    if (Settings.UseVirtualBrightness)
                                    {
                                        // Virtual brightness dims the rendered image by preset
                                        // over maximum, so 50 of 100 gives 0.5, while the hardware
                                        // still receives the preset value below.
                                        Renderer.SetBrightness((double)Settings.BrightnessPreset.Brightness / Settings.MaxBrightness);
                                    }
                                    LoadCurrentDash(data);
                                    SetBrightnessInternal(Settings.BrightnessPreset.Brightness);
                                    // we test for null because display can crash just after, 

                                    if (Renderer?.BrowserBitmap() != null)
                                    {
                                        if (IsLCDOpen())
                                        {
                                            ProcessTouch();
                                            SendPicture();
                                            didSend = true;
                                        }
                                    }
                                }
                                else
                                {
                                    SetBrightnessInternal(Settings.BrightnessPreset.Brightness);
                                }
                                // Gives subclasses a hook on passes that produced no frame; the
                                // default does nothing.
                                if (!didSend)
                                {
                                    NoPicture();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // An error inside a pass closes everything but keeps the loop running,
                            // so the device can be found again on later passes.
                            Logging.Current.Error(DisplayTypeName + " error " + e.ToString());
                            CloseAll();
                        }
                    }
                    // Releases any suspend or shutdown handler waiting for this pass to finish.
                    renderEvent.Set();
                }
                CloseAll();
            }
            catch (BitmapDisplayProxyException ex)
            {
                // A license failure opens a 30-second reset window; a thread started later by
                // StartRefresh keeps the display closed until the window ends.
                if (ex.ExitCode == LicenseErrorExitCode)
                {
                    // force reconnect
                    forceResetTime = DateTime.UtcNow;
                    forceResetDisconnectDuration = 30000;
                }
                else
                {
                    Logging.Current.Error(DisplayTypeName + " error " + ex.ToString());
                }
            }
            catch (PipeServerBaseRemoteServiceLostException)
            {
                Logging.Current.Info($"{DisplayTypeName} remote process has exited.");
            }
            catch (Exception e)
            {
                Logging.Current.Error(DisplayTypeName + " error " + e.ToString());
            }
            finally
            {
                refreshThread = null;
                Settings.Status = Status.Disconnected;
            }
        }

        protected virtual void NoPicture()
        {
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first SendPicture call always counts as a forced
        /// refresh.
        /// </summary>
        private DateTime lastDataSent;
        double oldFpsTicks;
        double oldRequestFpsTicks;
        double oldRenderTicks;
        Point lastPoint;
        bool pressed;
        /// <summary>
        /// Remembers that the previous check was inside a reset, so the end of the window is
        /// handled exactly once.
        /// </summary>
        bool wasForceReset;




        /// <summary>
        /// Example: after ForceReset(250), checks within 250 ms return true; the first check after
        /// that returns false, clears lastOpenAttempt so reopening is immediate, and sets the
        /// duration back to 0 so later ForceReset calls are not stretched by the old one.
        /// </summary>
        private bool GetForceResetStatus()
        {
            bool forceReset = computerSuspended || (DateTime.UtcNow - forceResetTime).TotalMilliseconds< forceResetDisconnectDuration;
            if (wasForceReset && !forceReset)
            {
                lastOpenAttempt = DateTime.MinValue;
                forceResetDisconnectDuration = 0;
                wasForceReset = false;
            }
            if (forceReset)
            {
                wasForceReset = true;
            }
            return forceReset;
        }
        internal void ShowDebugger()
        {
            Renderer?.ShowDebugger();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region abstract
        /// <summary>
        /// Return null when nothing is touched; this ends a Regular-mode press.
        /// </summary>
        protected abstract Point? GetTouchPoint();

        protected abstract void ClearScreen();

        protected abstract void CloseDisplay();

        /// <summary>
        /// Called from the render thread and from the power and session event handlers.
        /// </summary>
        protected abstract bool IsLCDOpen();

        protected abstract void OpenDisplay();

        /// <summary>
        /// bmp holds 4 bytes per pixel in device dimensions; flipping the image is left to the
        /// implementation.
        /// </summary>
        protected abstract void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay);

        /// <summary>
        /// Receives preset values while running and 0 when blanking or idling.
        /// </summary>
        protected abstract void SetBrightness(int brightness); 
        #endregion
    }
}
