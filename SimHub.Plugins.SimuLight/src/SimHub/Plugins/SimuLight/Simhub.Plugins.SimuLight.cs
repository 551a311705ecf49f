/*
 * Samples the screen and drives ambient lighting from it, through an Adalight-style output and
 * through Bluetooth lights (generic controllers and Govee devices). DataUpdate starts a game loop
 * while either output is enabled and tears it down when both are off. On each tick, Worker starts
 * a background frame grab only if the previous grab has finished. On the loop thread it then
 * computes a smoothed scene luminosity, averages the colour of each configured area under the
 * capture engine's lock, and pushes the results to the outputs. Settings is loaded in Init and
 * read by every other method, including a 50 ms UI timer and freeze actions that stop new frames
 * from replacing the stored capture.
 */
using GameReaderCommon;
using Govee;
using Govee.Models;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;
using SharpDX.Direct3D9;
using SHB.GoveeLight;
using SimHub.Bluetooth;
using SimHub.Localization;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using InputManager.Mouse;
using Simhub.Plugins.SimuLight.Core;
using Simhub.Plugins.SimuLight.Core.Bluetooth;
using Simhub.Plugins.SimuLight.Core.Outputs;
using Simhub.Plugins.SimuLight.Models;
using Simhub.Plugins.SimuLight.UI;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TaltaZa;
using TaltaZa.Extensions;
using Color = System.Windows.Media.Color;
using static Simhub.Plugins.SimuLight.Core.RawRectangleExtensions;

namespace Simhub.Plugins.SimuLight
{
    [PluginDescription("Experimental support for adalight compatible led strips and Govee bluetooth flow lights.")]
    [PluginAuthor("Lumen Works")]
    [PluginName("Ambient lights")]
    [NoAutoEnablePlugin]
    [CertifiedPlugin]
    public class SimuLightPlugin : IPlugin, IWPFSettings, IMainMenu, IWPFSettingsV2, IDataPlugin, IReusable, ISettingPlugin

    {
        public string LeftMenuTitle => null;
        public CaptureEngine CaptureEngine { get; set; }
        public PluginManager PluginManager { get; set; }
        public int Priority => 15;
        public string IconName => null;
        public System.Windows.Media.ImageSource PictureIcon => Properties.Resources.ledstrip.ToIcon();
        public SimuLightSettings Settings { get; private set; }
        /// <summary>
        /// Created in Init; each tick copies the primary screen size into Settings and, if enabled,
        /// refreshes the capture preview.
        /// </summary>
        public DispatcherTimer UIRefreshTimer { get; private set; }
        /// <summary>
        /// Holds a stopwatch that starts when an instance is built; the constructor is private, so
        /// only code inside this class can create one.
        /// </summary>
        private class TimedMovingAverage
        {
            private class DataPoint
            {
                public long TimeStamp { get; set; }
                public double Value { get; set; }
            }
            private TimedMovingAverage()
            {
                this.StopWatch = new Stopwatch();
                StopWatch.Start();
            }


            public Stopwatch StopWatch { get; }
        }


        /// <summary>
        /// One shared instance, so repeated CreateCaptureEngine calls from successive ticks all go
        /// through the same Debouncer.
        /// </summary>
        private Debouncer Debouncer = new Debouncer(5000);
        private AdaLightOutput AdaLightOutput;
        /// <summary>
        /// Non-null only while at least one output is enabled; set by CreateGameLoop and cleared by
        /// DisposeGameloop.
        /// </summary>
        private GameReaderCommon.GameLoop gameLoop;
        /// <summary>
        /// Taken from GoveeDriver.GetInstance when the first Govee device is processed, and
        /// released when none remain or in DisposeBT.
        /// </summary>
        private GoveeDriverInstance driver;
        /// <summary>
        /// The most recent frame-grab task; Worker starts a new grab only after this one has
        /// completed.
        /// </summary>
        private Task capturetask;
        /// <summary>
        /// Clock for the time-weighted luminosity smoothing; lastSmoothingTime holds its reading at
        /// the last applied update.
        /// </summary>
        private Stopwatch sw = new Stopwatch();
        private TimeSpan lastSmoothingTime;
        private PluginMessage freezeMessage;

        /// <summary>
        /// The game data is not read here; this only keeps the game loop's existence in step with
        /// the two enable flags. Because the two conditions are complementary, every call either
        /// ensures a loop exists or disposes it.
        /// </summary>
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            if (Settings.OutputSettings.IsEnabled || Settings.BluetoothSettings.IsEnabled)
            {
                if (gameLoop == null)
                {
                    CreateGameLoop();
                }
            }

            if (!Settings.OutputSettings.IsEnabled && !Settings.BluetoothSettings.IsEnabled)
            {
                DisposeGameloop();
            }
        }

        private void CreateGameLoop()
        {
            gameLoop = new GameReaderCommon.GameLoop(false);
            // Sets the interval between Elapsed events, and each event runs Worker.
            gameLoop.Interval = 30;
            gameLoop.Elapsed += GameLoop_Elapsed;
            gameLoop.Enabled = true;

        }

        private void GameLoop_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Worker();
        }

        /// <summary>
        /// Runs on each game loop tick: it grabs a new frame in the background, then processes the
        /// stored frame. When both outputs are off, it tears down the capture side instead.
        /// </summary>
        private void Worker()
        {
            if (Settings.OutputSettings.IsEnabled || Settings.BluetoothSettings.IsEnabled)
            {
                // A null task (the first tick) counts as completed. While a grab is still running,
                // this tick skips grabbing and processes the frame already stored.
                if (capturetask?.IsCompleted ?? true)
                {
                    capturetask = Task.Run(() =>
                    {
                        try
                        {
                            // CreateCaptureEngine goes through the Debouncer, so CaptureEngine is
                            // checked again below rather than assumed to be set.
                            if (CaptureEngine == null)
                            {
                                CreateCaptureEngine();
                            }

                            if (CaptureEngine != null)
                            {
                                // A new frame replaces the stored one when none is stored yet or
                                // freeze is off. With freeze on and a frame present, the outputs
                                // keep showing the old frame.
                                if (Settings?.CaptureState?.Capture == null || !Settings.FreezeCapture)
                                {
                                    Settings.CaptureState = CaptureEngine.GetLatestFrame();
                                    Settings.IsCaptureError = false;
                                }
                            }


                        }
                        catch
                        {
                            // Any failure drops the engine, so a later tick rebuilds it through
                            // CreateCaptureEngine, and flags the error for the UI.
                            DisposeCaptureEngine();
                            Settings.IsCaptureError = true;
                        }
                    });
                }
                // This runs without waiting for the grab task, using whatever frame is currently
                // stored, possibly one from an earlier tick.
                if (Settings?.CaptureState?.Capture != null && CaptureEngine != null)
                {
                    ProcessCapture(CaptureEngine);
                }
            }
            else
            {
                // Waits for any grab in flight before disposing the engine, so the engine is not
                // disposed while the task is still using it.
                capturetask?.Wait();
                CaptureEngine?.Dispose();
                CaptureEngine = null;
                DisposeAdaLight();
                Settings.IsCaptureError = false;
            }

        }

        private void ProcessCapture(CaptureEngine CaptureEngine)
        {
            // Runs first because ProcessBluetooth passes SmoothedLuminosity to the colour
            // processor.
            ComputeLuminosityMetrics(CaptureEngine);

            if (Settings.OutputSettings.IsEnabled)
            {
                // Suspends only when this output's setting asks for it and GetMonitorPowerStatus
                // returns false; each output has its own setting.
                bool suspend = Settings.OutputSettings.SceneCorrectionSettings.SuspendLightsWhenMonitorIsOff  && PluginManager.GetMonitorPowerStatus() == false;
                ProcessAdaLight(CaptureEngine, suspend);
            }
            else
            {
                // Turning one output off disposes only that output, while the other keeps running.
                DisposeAdaLight();
            }
            if (Settings.BluetoothSettings.IsEnabled)
            {
                bool suspend = Settings.BluetoothSettings.SceneCorrectionSettings.SuspendLightsWhenMonitorIsOff && PluginManager.GetMonitorPowerStatus() == false;

                ProcessBluetooth(CaptureEngine, suspend);
            }
            else
            {
                DisposeBT();
            }
        }

        /// <summary>
        /// Converts the sensing area's brightness to a percentage of 240 (e.g. 120 gives 50), then
        /// blends it into SmoothedLuminosity over a 5000 ms window. Example: with a smoothed value
        /// of 20, a new value of 80 and a delta of 1000 ms, the result is (80*1000 + 20*4000)/5000
        /// = 32.
        /// </summary>
        private void ComputeLuminosityMetrics(CaptureEngine CaptureEngine)
        {
            var b1 = GetOverallBrightness(CaptureEngine, Settings.CaptureState.Capture);
            Settings.LastLuminosity = (b1 / 240d) * 100;

            if (Settings.SmoothedLuminosity == null)
            {
                // The first value seeds the average directly. sw starts on the next call, whose
                // delta is about zero, so blending begins on the call after that.
                Settings.SmoothedLuminosity = (float)Settings.LastLuminosity;
            }
            else
            {
                if (!sw.IsRunning)
                {
                    sw.Start();
                }

                // The window length in milliseconds; a delta of this size or more gives the newest
                // value the full weight.
                float wSum = 5 * 1000;
                var time = sw.Elapsed;
                float delta = (float)(time.TotalMilliseconds - lastSmoothingTime.TotalMilliseconds);
                // A zero or negative delta, such as two calls in the same millisecond, leaves the
                // average unchanged so that lastSmoothingTime never moves backwards.
                if (delta > 0)
                {
                    lastSmoothingTime = time;
                    // Capping delta at wSum keeps the old value's weight (wSum - delta) from going
                    // negative, so after a pause of 5 s or more the average jumps straight to
                    // LastLuminosity.
                    delta = delta.Clamp(0, wSum);
                    Settings.SmoothedLuminosity = (((float)Settings.LastLuminosity * delta) + (Settings.SmoothedLuminosity * (wSum - delta))) / wSum;
                }
            }
        }

        /// <summary>
        /// Inside the debounced action, the new engine grabs a frame at once, so CaptureState holds
        /// a capture as soon as CaptureEngine is set.
        /// </summary>
        private void CreateCaptureEngine()
        {
            Debouncer.Debounce(() =>
            {
                CaptureEngine = new CaptureEngine(0, 0);
                Settings.CaptureState = CaptureEngine.GetLatestFrame();
            });
        }

        private void DisposeCaptureEngine()
        {
            CaptureEngine?.Dispose();
            // Clearing the field makes Worker create a new engine on a later tick.
            CaptureEngine = null;
        }

        private void DisposeAdaLight()
        {
            AdaLightOutput?.Dispose();
            AdaLightOutput = null;
        }

        /// <summary>
        /// Computes a colour for every area of every Bluetooth-section device, then sends the
        /// colours to plain Bluetooth controllers and to Govee devices. Suspended areas get black,
        /// areas reporting IsMouseDown get a fixed dark red with white mode off, and all others go
        /// through the colour processor. If SmoothedLuminosity is null, the processor receives 0.
        /// </summary>
        private void ProcessBluetooth(CaptureEngine CaptureEngine, bool suspended)
        {
            UpdateAreas(CaptureEngine, Settings.BluetoothSettings, Settings.CaptureState.Capture);

            foreach (var d in Settings.BluetoothSettings.Devices)
            {
                foreach (var a in d.AllAreas)
                {
                    if (suspended)
                    {
                        a.ProcessedColor = Color.FromRgb(0, 0, 0);
                    }
                    else if (a.IsMouseDown)
                    {
                        a.UseWhite = false;
                        a.ProcessedColor = Color.FromRgb(128, 0, 0);
                    }
                    else
                    {
                        var c = Settings.BluetoothSettings.ColorProcessor.Process(a, Settings.SmoothedLuminosity.GetValueOrDefault(),
                            Settings.BluetoothSettings.SceneCorrectionSettings, d.ColorCorrectionSettings);
                        a.ProcessedColor = c;
                        // White mode is used only when the device both asks for it and supports
                        // it.
                        a.UseWhite = d.UseWhite && d.SupportsWhite;
                    }

                }
            }

            foreach (var bt in Settings.BluetoothSettings.Devices.OfType<AssociatedBTDevice>())
            {
                // Controllers are created lazily and reused on later ticks. Devices whose
                // discriminating service UUID matches this one get BluetoothLightDeviceProxy_2,
                // and all others get BluetoothLightDeviceProxy.
                if (bt.Controller == null)
                {
                    if (bt.DiscriminatingServiceUUId == Guid.Parse("0000ffe0-0000-1000-8000-00805f9b34fb"))
                    { 
                        bt.Controller = new BluetoothLightDeviceProxy_2(bt.BluetoothAdress);
                    }
                    else
                    { 
                        bt.Controller = new BluetoothLightDeviceProxy(bt.BluetoothAdress);
                    }
                }
                // Plain Bluetooth devices receive only their CaptureArea's mode and colour on
                // every tick; IsConnected mirrors the controller's state afterwards.
                bt.Controller.SetMode(bt.CaptureArea.UseWhite);
                bt.Controller.SendColor(bt.CaptureArea.ProcessedColor);
                bt.IsConnected = bt.Controller.Connected;
            }

            var gd = Settings.BluetoothSettings.Devices.OfType<AssociatedGoveeDevice>().ToList();

            if (gd.Any())
            {
                if (driver == null)
                {
                    driver = GoveeDriver.GetInstance();
                }

                foreach (var g in gd)
                {
                    // Each device is looked up by ID on every tick, so one that appears or
                    // disappears changes Device and IsConnected on the next tick. Its colours are
                    // sent in AllAreas order.
                    var gol = driver.GoveeDriver.GetDeviceById(g.ID);
                    if (gol != null)
                    {
                        g.Device = gol;
                        g.IsConnected = true;
                        gol.SetColors(g.AllAreas.Select(i => i.ProcessedColor.ToDrawingColor()));
                    }
                    else
                    {
                        g.Device = null;
                        g.IsConnected = false;
                    }
                }
            }
            else
            {
                // With no Govee devices configured, the shared driver is released.
                driver?.Release();
                driver = null;

            }
        }

        /// <summary>
        /// Samples the AreaBuilder areas, creates the Adalight output once and reuses it until
        /// DisposeAdaLight clears it, then updates it with the suspend flag.
        /// </summary>
        private void ProcessAdaLight(CaptureEngine CaptureEngine, bool suspend)
        {
            UpdateAreas(CaptureEngine, Settings.AreaBuilder, Settings.CaptureState.Capture);
            AdaLightOutput = AdaLightOutput ?? new AdaLightOutput(Settings.OutputSettings, Settings);
            AdaLightOutput.Update(Settings.AreaBuilder, suspend);
        }

        /// <summary>
        /// Returns 0 when there is no engine, since GetLock is then skipped, or when the sensing
        /// area does not fit the frame. Otherwise it returns the average luminosity of the sensing
        /// area, sampled on a grid that is one tenth of the whole frame. For example, a 1920x1080
        /// frame gives a column stride of 192 and a row stride of 108.
        /// </summary>
        private double GetOverallBrightness(CaptureEngine CaptureEngine, System.Drawing.Bitmap capture)
        {
            double brightness = 0;

            CaptureEngine?.GetLock(() =>
            {
                var width = capture.Width;
                var height = capture.Height;

                var captureArea = new Rectangle(0, 0, width, height);

                var bitmapData = capture?.LockBits(
                    new Rectangle(0, 0, capture.Width, capture.Height),
                    ImageLockMode.ReadOnly,
                    PixelFormat.Format32bppRgb);

                if (bitmapData != null)
                {
                    try
                    {
                        // Maps the sensing area onto the current frame size before its position is
                        // validated and read.
                        Settings.SceneBrightessSensingArea.ComputeActualPosition(captureArea);
                        if (!Settings.SceneBrightessSensingArea.ActualPosition.IsCaptureAreaValid(width, height))
                        {
                            brightness = 0;
                            // This returns from the lambda only; the finally block still unlocks
                            // the bitmap.
                            return;
                        }

                        int columnStride = Math.Max(1, width / 10);
                        int rowStride = Math.Max(1, height / 10);

                        brightness = bitmapData.GetAverageLuminosityOfRectangularRegion(Settings.SceneBrightessSensingArea.ActualPosition, rowStride, columnStride);
                    }
                    finally
                    {
                        capture.UnlockBits(bitmapData);
                    }
                }
            });

            return brightness;
        }

        /// <summary>
        /// Under the engine lock, sets CurrentColor for each area whose position fits the frame,
        /// sampling with strides of a tenth of that area's size, with a minimum of 1. A 200x50 area
        /// gives a column stride of 20 and a row stride of 5. Areas that do not fit keep their
        /// previous CurrentColor.
        /// </summary>
        private void UpdateAreas(CaptureEngine CaptureEngine, IAreaContainer areaBuilder, System.Drawing.Bitmap capture)
        {
            CaptureEngine.GetLock(() =>
            {
                var width = capture.Width;
                var height = capture.Height;

                BitmapData bitmapData = capture.LockBits(
                    new Rectangle(0, 0, capture.Width, capture.Height),
                    ImageLockMode.ReadOnly,
                    PixelFormat.Format32bppRgb);
                // Holding the container's lock object keeps other code that locks it from seeing
                // the size and colours half updated.
                lock (areaBuilder.GetLockObject())
                {
                    // Set before iterating, so that ActualPosition matches the captured frame's
                    // dimensions.
                    areaBuilder.SetFinalSize(new System.Drawing.Size(width, height));

                    foreach (var area in areaBuilder.GetAreas())
                    {
                        if (area.ActualPosition.IsCaptureAreaValid(width, height))
                        {
                            int columnStride = Math.Max(1, area.ActualPosition.Width / 10);
                            int rowStride = Math.Max(1, area.ActualPosition.Height / 10);

                            area.CurrentColor = bitmapData.GetAverageColorOfRectangularRegion(area.ActualPosition,
                                rowStride,
                                columnStride);
                        }
                    }
                }
                capture.UnlockBits(bitmapData);
            });
        }
        public void End(PluginManager pluginManager)
        {
        }

        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            // Returns a new control on each call, bound to the shared Settings instance.
            return new Simhub.Plugins.SimuLight.UI.SimuLightSettingsControl() { DataContext = this.Settings };
        }



        /// <summary>
        /// If loading fails, the error is logged and default settings are used. Settings are
        /// loaded only once across repeated Init calls.
        /// </summary>
        public void Init(PluginManager pluginManager)
        {
            if (this.Settings == null)
            {
                LoadSettings();
            }

            UIRefreshTimer = new DispatcherTimer(DispatcherPriority.Render);
            UIRefreshTimer.Interval = TimeSpan.FromSeconds(0.05);
            UIRefreshTimer.Tick += UIRefreshTimer_Tick;
            UIRefreshTimer.Start();
            // Created before the actions are registered, because each action calls
            // TriggerFreezeMessage, which uses this message.
            freezeMessage = pluginManager.AddPluginMessage("Ambiant lights freeze status");
            pluginManager.AddAction<SimuLightPlugin>("FreezeCapture", (pm, s) =>
            {
                Settings.FreezeCapture = true;
                TriggerFreezeMessage();
            });
            pluginManager.AddAction<SimuLightPlugin>("UnfreezeCapture", (pm, s) =>
            {
                Settings.FreezeCapture = false ;
                TriggerFreezeMessage();
            });
            pluginManager.AddAction<SimuLightPlugin>("ToggleFreezeCapture", (pm, s) =>
            {
                this.Settings.FreezeCapture = !this.Settings.FreezeCapture;
                TriggerFreezeMessage();
            });

        }

        private void TriggerFreezeMessage()
        {
            freezeMessage.Trigger(Settings.FreezeCapture ? "Freezed" : "Unfreezed");
        }

        /// <summary>
        /// Runs every 50 ms on the dispatcher, copying the primary screen's bounds into Settings
        /// and refreshing the preview only when it is enabled and an engine exists.
        /// </summary>
        private void UIRefreshTimer_Tick(object sender, EventArgs e)
        {
            Settings.ForcedWidth = System.Windows.Forms.Screen.AllScreens.Where(s => s.Primary).FirstOrDefault().Bounds.Width;
            Settings.ForcedHeight = System.Windows.Forms.Screen.AllScreens.Where(s => s.Primary).FirstOrDefault().Bounds.Height;

            if (Settings.ShowRealTimePreview)
            {
                CaptureEngine?.RefreshPreview();
            }
        }

        /// <summary>
        /// Stops the game loop first, so that no tick runs while the outputs and engine are
        /// disposed. DisposeGameloop already disposes Bluetooth and Adalight, so the later calls
        /// here find those fields null.
        /// </summary>
        public void FinalizePlugin()
        {
            DisposeGameloop();
            DisposeAdaLight();
            DisposeBT();
            DisposeCaptureEngine();
        }

        private void DisposeGameloop()
        {
            if (gameLoop != null)
            {
                // WaitForEnd follows Exit so that the outputs below are disposed only after the
                // loop has ended.
                gameLoop.Exit = true;
                gameLoop.WaitForEnd();
                gameLoop = null;
            }

            DisposeBT();
            DisposeAdaLight();
        }

        /// <summary>
        /// Disposes and clears every Bluetooth controller, so ProcessBluetooth creates fresh ones
        /// on its next run. Govee device references are cleared, leaving IsConnected as it was, and
        /// the shared driver is released.
        /// </summary>
        private void DisposeBT()
        {
            foreach (var e in Settings.BluetoothSettings.Devices.OfType<AssociatedBTDevice>())
            {
                e.Controller?.Dispose();
                e.Controller = null;
            }

            foreach (var e in Settings.BluetoothSettings.Devices.OfType<AssociatedGoveeDevice>())
            {
                e.Device = null;
            }

            driver?.Release();
            driver = null;
        }

        public void SaveSettings()
        {
            // Nothing is written when no file name is available.
            if (SettingsFileName != null)
            {
                Settings.ToJsonFileWithVersionning(SettingsFileName);
            }
        }

        /// <summary>
        /// Falls back to new default settings when the file yields null or loading throws; an
        /// exception is logged first.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                Settings = SettingsFileName.FromJsonFileWithVersionning<SimuLightSettings>();
                if (Settings == null)
                {
                    Settings = new SimuLightSettings();
                }
            }
            catch (Exception e)
            {
                SimHub.Logging.Current.Error(e.ToString());
                Settings = new SimuLightSettings();
            }
        }

        /// <summary>
        /// Resolved through PluginManager on every access, so PluginManager must be set before
        /// settings are loaded or saved.
        /// </summary>
        public string SettingsFileName => this.PluginManager.GetCommonStoragePath("SimuLightSettings.json");

    }
}
