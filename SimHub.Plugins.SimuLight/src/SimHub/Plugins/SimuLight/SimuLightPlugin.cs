/*
 * Drives ambient lights from screen capture inside the plugin manager. DataUpdate starts a game
 * loop on demand whenever either output is enabled. Each 30 ms tick of that loop runs Worker,
 * which refreshes the capture engine's latest frame on a background task and then calls
 * ProcessCapture. ProcessCapture locks that frame, updates the scene luminosity and area colours,
 * and pushes the results to the AdaLight output and the Bluetooth devices. The Settings object is
 * shared state read by the worker, the UI timer, registered actions and exposed properties, so
 * Init must run before DataUpdate. A power suspend tears everything down through FinalizePlugin.
 */
namespace SimHub.Plugins.SimuLight
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using GameReaderCommon;
    using SimHub.Plugins.SimuLight.AreasProfiles;
    using SimHub.Plugins.SimuLight.Core;
    using SimHub.Plugins.SimuLight.Core.Colors;
    using SimHub.Plugins.SimuLight.Core.Outputs;
    using SimHub.Plugins.SimuLight.Models;
    using SimHub.Plugins.SimuLight.Properties;
    using SimHub.Plugins.SimuLight.UI;
    using TaltaZa;
    using TaltaZa.Extensions;
    using TaltaZa.MonitorExtendedInfos;

    /// <summary>
    /// Plugin implementation for experimental ambiant light support
    /// </summary>
    [PluginName("Ambient lights")]
    [PluginDescription("Experimental support for adalight compatible led strips and Govee bluetooth flow lights.")]
    [PluginAuthor("SimHub")]
    [NoAutoEnablePlugin]
    [CertifiedPlugin]
    public class SimuLightPlugin : IPlugin, IWPFSettings, IMainMenu, IWPFSettingsV2, IDataPlugin
    {
        /// <summary>
        /// Capture engine creation runs through this debouncer, constructed with 5000; Worker
        /// resets it whenever the engine is torn down for recreation or because capture is
        /// disabled.
        /// </summary>
        private Debouncer captureDebouncer = new Debouncer(5000);
        /// <summary>
        /// Started on the second luminosity sample; its elapsed time is the clock used for the
        /// smoothing deltas in ComputeLuminosityMetrics.
        /// </summary>
        private Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Created on the first ProcessAdaLight call and cleared by DisposeAdaLight, so the next
        /// tick after a dispose builds a fresh output from the current settings.
        /// </summary>
        private AdaLightOutput AdaLightOutput;
        /// <summary>
        /// Background frame-refresh task; Worker starts a new one only once this one has finished,
        /// so at most one refresh runs at a time.
        /// </summary>
        private Task captureTask;
        private PluginMessage freezeMessage;
        private PluginMessage profileMessage;
        private PluginMessage adaStatusMessage;
        /// <summary>
        /// Null means the loop is not running; DataUpdate creates it and DisposeGameLoop clears it.
        /// </summary>
        private GameLoop gameLoop;
        /// <summary>
        /// Stopwatch time of the last applied smoothing step, used to compute the next delta.
        /// </summary>
        private TimeSpan lastSmoothingTime;
        /// <summary>
        /// Set on a suspend power event and cleared by any other power mode; it also keeps repeated
        /// suspend events from finalizing twice.
        /// </summary>
        private bool computerSuspended;

        public CaptureEngine CaptureEngine { get; set; }
        public string IconName => null;
        public string LeftMenuTitle => null;

        /// <summary>
        /// Gets the picture icon.
        /// </summary>
        /// <value>
        /// The picture icon.
        /// </value>
        public System.Windows.Media.ImageSource PictureIcon => Resources.ledstrip.ToIcon();

        /// <summary>
        /// Gets or sets the overlay manager
        /// </summary>
        public PluginManager PluginManager { get; set; }

        /// <summary>
        /// Gets the plugins execution priority. (Not used in the context)
        /// </summary>
        public int Priority => 15;

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public SimuLightSettings Settings { get; private set; }

        /// <summary>
        /// Gets the settings file name.
        /// </summary>
        /// <value>
        /// The settings file name.
        /// </value>
        public string SettingsFileName => PluginManager.GetCommonStoragePath("SimuLightSettings.json");

        /// <summary>
        /// Render-priority UI timer ticking every 0.05 s (20 times a second); it is created and
        /// started in Init.
        /// </summary>
        public DispatcherTimer UIRefreshTimer { get; private set; }

        /// <summary>
        /// Called one time per game data update, contains all normalized game data,
        /// raw data are intentionnally "hidden" under a generic object type (A plugin SHOULD NOT USE IT)
        ///
        /// This method is on the critical path, it must execute as fast as possible and avoid throwing any error
        ///
        /// </summary>
        /// <param name="pluginManager"></param>
        /// <param name="data">Current game data, including current and previous data frame.</param>
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            // Either output being enabled is enough to start the loop; once created, it is reused
            // until both outputs are disabled.
            if (Settings.OutputSettings.IsEnabled || Settings.BluetoothSettings.IsEnabled)
            {
                if (gameLoop is null)
                {
                    CreateGameLoop();
                }
            }

            // Delayed capture engine cleanup
            if (!Settings.OutputSettings.IsEnabled && !Settings.BluetoothSettings.IsEnabled)
            {
                // Both outputs are off, so everything is torn down on every update; each disposer
                // tolerates state that is already released.
                DisposeGameLoop();
                DisposeCaptureEngine();
            }
        }

        /// <summary>
        /// Called at plugin manager stop, close/displose anything needed here !
        /// Plugins are rebuilt at game change
        /// </summary>
        /// <param name="pluginManager"></param>
        public void End(PluginManager pluginManager)
        {
            // Removes the static event subscription made in Init; without it, the system event
            // would keep invoking this instance after it is ended.
            SystemEvents.PowerModeChanged -= OnPowerChange;
        }

        /// <summary>
        /// Finals the plugins.
        /// </summary>
        public void FinalizePlugin()
        {
            // The loop is stopped first so the worker cannot recreate outputs while they are being
            // released. DisposeGameLoop already disposes Bluetooth and AdaLight, so the next two
            // calls find nothing left to release.
            DisposeGameLoop();
            DisposeAdaLight();
            DisposeBT();
            DisposeCaptureEngine();
        }

        /// <summary>
        /// Returns the settings control, return null if no settings control is required
        /// </summary>
        /// <param name="pluginManager"></param>
        /// <returns></returns>
        public Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            // The control binds directly to the live settings instance, so edits made in it are
            // read by the worker on its next tick.
            return new SimuLightSettingsControl() { DataContext = Settings }
                ;
        }

        /// <summary>
        /// Suspend stops all lights once, guarded by computerSuspended. Any other mode clears the
        /// flag; the lights then restart because DataUpdate recreates the game loop, which was set
        /// to null during finalization.
        /// </summary>
        private void OnPowerChange(object s, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                default:
                    if (computerSuspended)
                    {
                        Logging.Current.Info("Computer resumed, restarting ambiant lights");
                    }
                    computerSuspended = false;
                    break;
                case PowerModes.Suspend:
                    if (!computerSuspended)
                    {
                        computerSuspended = true;
                        FinalizePlugin();
                        Logging.Current.Info("Computer going to sleep, stopping ambiant lights");
                    }
                    break;
            }
        }

        /// <summary>
        /// Called once after plugins startup
        /// Plugins are rebuilt at game change
        /// </summary>
        /// <param name="pluginManager"></param>
        public void Init(PluginManager pluginManager)
        {
            // Paired with the unsubscription in End.
            SystemEvents.PowerModeChanged += OnPowerChange;

            // Settings are loaded only when this instance has none yet; an existing instance is
            // kept.
            if (Settings is null)
            {
                LoadSettings();
            }

            UIRefreshTimer = new DispatcherTimer(DispatcherPriority.Render)
            {
                Interval = TimeSpan.FromSeconds(0.05),
            };
            UIRefreshTimer.Tick += UIRefreshTimer_Tick;
            UIRefreshTimer.Start();

            // Handles used by the Trigger* helpers; several different status messages share
            // adaStatusMessage.
            freezeMessage = pluginManager.AddPluginMessage("Ambiant lights freeze status");
            profileMessage = pluginManager.AddPluginMessage("Area profile");
            adaStatusMessage = pluginManager.AddPluginMessage("Ambiant lights");

            // Freeze actions only change Settings.FreezeCapture; Worker passes the flag to the
            // capture engine on its next background refresh.
            pluginManager.AddAction<SimuLightPlugin>("FreezeCapture", (pm, s) =>
            {
                Settings.FreezeCapture = true;
                TriggerFreezeMessage();
            });
            pluginManager.AddAction<SimuLightPlugin>("UnfreezeCapture", (pm, s) =>
            {
                Settings.FreezeCapture = false;
                TriggerFreezeMessage();
            });
            pluginManager.AddAction<SimuLightPlugin>("ToggleFreezeCapture", (pm, s) =>
            {
                Settings.FreezeCapture = !Settings.FreezeCapture;
                TriggerFreezeMessage();
            });
            pluginManager.AddAction<SimuLightPlugin>("ToggleAdaLightEnabled", (pm, s) =>
            {
                Settings.OutputSettings.IsEnabled = !Settings.OutputSettings.IsEnabled;
                TriggerAdaStatusMessage();
            });
            pluginManager.AddAction<SimuLightPlugin>("ToggleOtherLightsEnabled", (pm, s) =>
            {
                Settings.BluetoothSettings.IsEnabled = !Settings.BluetoothSettings.IsEnabled;
                TriggerOtherStatusMessage();
            });

            // Profile navigation affects only the Bluetooth profile store, and the message then
            // shows the resulting current profile's name.
            pluginManager.AddAction<SimuLightPlugin>("NextOtherLightsCaptureAreaProfile", (pm, s) =>
            {
                Settings.BluetoothSettings.ProfilesStore.NextProfile();
                ShowProfileMessage();
            });
            pluginManager.AddAction<SimuLightPlugin>("PreviousOtherLightsCaptureAreaProfile", (pm, s) =>
            {
                Settings.BluetoothSettings.ProfilesStore.PreviousProfile();
                ShowProfileMessage();
            });

            pluginManager.AddAction<SimuLightPlugin>("ToggleAdaLightSceneMode", (pm, s) =>
            {
                // Adding 1 and taking the result modulo 2 alternates between the enum members
                // numbered 0 and 1, e.g. 0 becomes 1 and 1 becomes 0.
                Settings.OutputSettings.SceneCorrectionSettings.DarkModeSelection =
                    (DarkModeSelection)(((int)Settings.OutputSettings.SceneCorrectionSettings.DarkModeSelection + 1) % 2)
                    ;
                TriggerAdaNightMessage();
            });

            pluginManager.AddAction<SimuLightPlugin>("ToggleOtherLightsSceneMode", (pm, s) =>
            {
                Settings.BluetoothSettings.SceneCorrectionSettings.DarkModeSelection =
                    (DarkModeSelection)(((int)Settings.BluetoothSettings.SceneCorrectionSettings.DarkModeSelection + 1) % 2)
                    ;

                TriggerOtherNightMessage();
            });

            // Each delegate reads the live settings when the property is evaluated, so values
            // follow changes made by actions or by the UI.
            this.AttachDelegate("OtherLightsEnabled", () => Settings.BluetoothSettings.IsEnabled);
            this.AttachDelegate("AdalightEnabled", () => Settings.OutputSettings.IsEnabled);

            this.AttachDelegate("OtherLightsDarkMode", () => Settings.BluetoothSettings.SceneCorrectionSettings.DarkModeSelection == DarkModeSelection.Dark);
            this.AttachDelegate("AdalightDarkMode", () => Settings.OutputSettings.SceneCorrectionSettings.DarkModeSelection == DarkModeSelection.Dark);

            this.AttachDelegate("OtherLightsGlobalBrightness", () => Settings.BluetoothSettings.SceneCorrectionSettings.GlobalBrightness);
            this.AttachDelegate("AdalightGlobalBrightness", () => Settings.OutputSettings.SceneCorrectionSettings.GlobalBrightness);

            this.AttachDelegate("CaptureFreeze", () => Settings.FreezeCapture);
        }

        public void ShowProfileMessage()
        {
            // Shows the name of the Bluetooth profile store's current profile.
            profileMessage.Trigger(Settings.BluetoothSettings.ProfilesStore.CurrentProfile.Name);
        }

        public void SaveSettings()
        {
            // Save main settings
            if (this.SettingsFileName != null)
            {
                // Main settings are written with a versioning argument of 10, then each effects
                // driver saves its own settings separately.
                Settings.ToJsonFileWithVersionning(SettingsFileName, 10);
            }
            Settings.BluetoothSettings.EffectsDriver.SaveSettings();
            Settings.OutputSettings.EffectsDriver.SaveSettings();
        }

        private void ComputeLuminosityMetrics(BitmapData bmpData)
        {
            // Brightness is scaled so that 240 maps to 100, e.g. 120 becomes 50.
            var bri = GetOverallBrightness(bmpData);

            Settings.LastLuminosity = bri / 240d * 100d;

            // The first sample seeds the smoothed value directly and returns, so averaging starts
            // from a real reading instead of from zero.
            if (!Settings.SmoothedLuminosity.HasValue)
            {
                Settings.SmoothedLuminosity = (float)Settings.LastLuminosity;
                return;
            }

            if (!sw.IsRunning)
            {
                sw.Start();
            }

            // Smoothing window expressed in stopwatch milliseconds.
            float refreshRate = 5000;

            var elapsedTime = sw.Elapsed;
            float deltaT = (float)(elapsedTime.TotalMilliseconds - lastSmoothingTime.TotalMilliseconds);

            // A zero or negative delta leaves both the smoothed value and lastSmoothingTime untouched, so a burst
            // of frames within the same millisecond does not divide or skew the average.
            if (deltaT > 0)
            {
                lastSmoothingTime = elapsedTime;
                deltaT = deltaT.Clamp(0, (float)refreshRate);
                // Weighted blend of the new reading and the old value, e.g. smoothed 40, last 90
                // and deltaT 500 give (90*500 + 40*4500) / 5000 = 45. A gap of 5000 ms or more is
                // clamped to the full window, which replaces the smoothed value with the last
                // reading.
                Settings.SmoothedLuminosity = (((float)Settings.LastLuminosity * deltaT) + (Settings.SmoothedLuminosity * (refreshRate - deltaT))) / refreshRate;
            }
        }

        /// <summary>
        /// Creates the screen capture.
        /// </summary>
        private void CreateCaptureEngine()
        {
            // The engine is built and CaptureState is seeded with its first frame inside the
            // debounced action, so no engine is assigned until that action runs.
            captureDebouncer.Debounce(() =>
            {
                CaptureEngine = GetCaptureEngine();

                Settings.CaptureState = CaptureEngine.GetLatestFrame();
            });
        }

        private CaptureEngine GetCaptureEngine()
        {
            Logging.Current.Info("Ambiant lights : Creating capture engine");

            // In Specific mode, an invalid target monitor breaks out of the switch to the
            // primary-monitor engine below. In Multiple mode, an engine is built even when no
            // monitor is valid, with an empty list.
            switch (Settings.CaptureMode)
            {
                case CaptureMode.Specific:
                    if (Settings.TargetMonitor.IsValid())
                    {
                        return new CaptureEngine(Settings.TargetMonitor.Monitor);
                    }

                    Logging.Current.Info("Ambiant lights : Defined target capture screen is not valid");

                    break;
                case CaptureMode.Multiple:
                    var monitors = Settings.TargetMonitors.MonitorChoices.Where(i => i.IsValid()).Select(i => i.Monitor).ToList();
                    if (!monitors.Any())
                    {
                        Logging.Current.Info("Ambiant lights : Multiple monitor, None of the defined monitors has been found");
                    }

                    return new CaptureEngine(monitors);
                case CaptureMode.Primary:
                default:
                    return new CaptureEngine(MonitorHelper.AttachedMonitors.FirstOrDefault(i => i.IsPrimary));
            }

            return new CaptureEngine(MonitorHelper.AttachedMonitors.FirstOrDefault(i => i.IsPrimary));
        }

        private void CreateGameLoop()
        {
            // The interval is set to 30 and each Elapsed event runs Worker; the loop is enabled
            // only after the handler is attached.
            gameLoop = new GameLoop(false);

            gameLoop.Interval = 30;
            gameLoop.Elapsed += GameLoop_Elapsed;

            gameLoop.Enabled = true;
        }

        /// <summary>
        /// Disposes the adalight.
        /// </summary>
        private void DisposeAdaLight()
        {
            if (AdaLightOutput != null)
            {
                AdaLightOutput.Dispose();
                AdaLightOutput = null;
            }
        }

        /// <summary>
        /// Disposes the BLE core.
        /// </summary>
        private void DisposeBT()
        {
            // Connected devices are stopped in parallel on pool threads, and the call blocks until
            // all of them have stopped.
            var tasks = new List<Task>();

            foreach (var device in Settings.BluetoothSettings.Devices)
            {
                if (device.IsConnected)
                {
                    tasks.Add(Task.Run(() => device.Stop()));
                }
            }

            if (tasks.Count > 0)
            {
                Task.WaitAll(tasks.ToArray());
            }
        }

        private void DisposeCaptureEngine()
        {
            if (CaptureEngine != null)
            {
                // Dispose runs on a pool task waited for up to 2000 ms; the reference is cleared
                // afterwards even if the dispose has not finished within that time.
                Task.Run(() => CaptureEngine?.Dispose())
                    .Wait(2000);
            }

            CaptureEngine = null;
        }

        private void DisposeGameLoop()
        {
            if (gameLoop is not null)
            {
                // Sets the exit flag and waits for the loop to end before the outputs it drives
                // are disposed.
                gameLoop.Exit = true;
                gameLoop.WaitForEnd();
                gameLoop = null;
            }

            DisposeBT();
            DisposeAdaLight();
        }

        private double GetOverallBrightness(BitmapData bitmapData)
        {
            double result = 0;

            int iWidth = bitmapData.Width;
            int iHeight = bitmapData.Height;
            Rectangle rect = new Rectangle(0, 0, iWidth, iHeight);

            if (bitmapData != null)
            {
                // The sensing area is resolved against the full frame rectangle; an area that is
                // invalid for the frame size yields a brightness of 0.
                Settings.SceneBrightessSensingArea.ComputeActualPosition(rect);

                if (!Settings.SceneBrightessSensingArea.ActualPosition.IsCaptureAreaValid(iWidth, iHeight))
                {
                    result = 0;
                }
                else
                {
                    // Width and height are divided by ten with a minimum of 1, e.g. 1920x1080
                    // gives 192 and 108, and are passed to the averaging helper in h, w order.
                    var w = Math.Max(1, iWidth / 10);
                    var h = Math.Max(1, iHeight / 10);

                    result = bitmapData.GetAverageLuminosityOfRectangularRegion(Settings.SceneBrightessSensingArea.ActualPosition, h, w);
                }
            }

            return result;
        }

        private void GameLoop_Elapsed(object sender, ElapsedEventArgs e)
        {
            Worker();
        }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                // Loads the settings with a versioning argument of 5, falling back to defaults
                // when the result is null.
                Settings = this.SettingsFileName.FromJsonFileWithVersionning<SimuLightSettings>(5);
                if (Settings is null)
                {
                    Settings = new SimuLightSettings();
                }

                // Set initial state
                if (!Settings.BluetoothSettings.ProfilesStore.Profiles.Any())
                {
                    Settings.BluetoothSettings.ProfilesStore.Profiles.Add(new AreaProfile() { Name = "Default profile" });
                }

                Settings.BluetoothSettings.ProfilesStore.Init();
            }
            catch (Exception e)
            {
                Logging.Current.Error(e.ToString());
                // After a failure, settings that were already assigned before the exception are
                // kept; only a missing instance is replaced with defaults plus a default profile.
                if (Settings is null)
                {
                    Settings = new SimuLightSettings();
                    Settings.BluetoothSettings.ProfilesStore.Profiles.Add(new AreaProfile() { Name = "Default profile" });
                    Settings.BluetoothSettings.ProfilesStore.Init();
                }
            }
        }

        private void ProcessAdaLight(CaptureEngine CaptureEngine, bool suspend)
        {
            // Effect results are computed over a transparent base colour and handed to the
            // AdaLight update together with the area builder and the suspend flag.
            var otherEffectsResults = Settings.OutputSettings.EffectsDriver.GetResult(Color.Transparent);

            AdaLightOutput = AdaLightOutput ?? new AdaLightOutput(Settings.OutputSettings, Settings);

            AdaLightOutput.Update(Settings.AreaBuilder, suspend, otherEffectsResults);
        }

        private void ProcessBluetooth(CaptureEngine CaptureEngine, bool suspended)
        {
            // Two passes are made. The first computes each area's ProcessedColor: black when
            // suspended, (128,0,0) while IsMouseDown, and otherwise the colour processor's result
            // using the smoothed luminosity (0 when there is none). Disabled devices are disposed
            // in this pass. The second pass blends effect colours over the processed colours and
            // sends them to each device.
            var otherEffectsResults = Settings.BluetoothSettings.EffectsDriver.GetResult(Color.Transparent);

            foreach (var device in Settings.BluetoothSettings.Devices)
            {
                if (device.IsEnabled)
                {
                    foreach (var areasGroup in device.AreasGroups)
                    {
                        foreach (var area in areasGroup.Areas)
                        {
                            if (suspended)
                            {
                                area.ProcessedColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
                            }
                            else if (area.IsMouseDown)
                            {
                                area.UseWhite = false;
                                area.ProcessedColor = System.Windows.Media.Color.FromRgb(128, 0, 0);
                            }
                            else
                            {
                                var finalColor = Settings.BluetoothSettings.ColorProcessor.Process(area, Settings.SmoothedLuminosity.GetValueOrDefault(), Settings.BluetoothSettings.SceneCorrectionSettings, device.ColorCorrectionSettings);
                                area.ProcessedColor = finalColor;
                                area.UseWhite = device.UseWhite && device.SupportsWhite;
                            }
                        }
                    }
                }
                else
                {
                    device.Dispose();
                }
            }

            foreach (var device in Settings.BluetoothSettings.Devices)
            {
                if (device.IsEnabled)
                {
                    var colorResults = new List<ColorResult>();

                    var areasGroups = device.AreasGroups;

                    foreach (var areasGroup in areasGroups)
                    {
                        foreach (var area in areasGroup.Areas)
                        {
                            var cApplyedColor = area.ProcessedColor;

                            // EffectsIndex is one-based: an index of 1 reads effect result 0.
                            // Areas that do not use effects blend with a transparent colour.
                            var otherColor = area.UseEffects ? otherEffectsResults.ItemAtIndexOrDefault(area.EffectsIndex - 1) : Color.Transparent;

                            var cBlend = SimHub.Plugins.DataPlugins.RGBDriver.LedResult.AlphaBlend(cApplyedColor.ToDrawingColor(), otherColor);

                            area.FinalColor = cBlend.ToMediaColor();

                            // Each area contributes one result tagged with its group, and the
                            // device receives the whole list in a single SetColors call.
                            colorResults.Add(new ColorResult(areasGroup, cBlend));
                        }
                    }

                    device.SetColors(colorResults);
                }
            }
        }

        private void ProcessCapture(CaptureEngine CaptureEngine)
        {
            var processAda = Settings.OutputSettings.IsEnabled;
            // Bluetooth processing also requires at least one enabled device.
            var processBT = Settings.BluetoothSettings.IsEnabled && Settings.BluetoothSettings.Devices.Any(i => i.IsEnabled);

            // With capture disabled, every area of both containers is set to black. No bitmap is
            // read in that case because the engine is null by then.
            if (!Settings.EnableCaptureEngine)
            {
                foreach (var area in Settings.AreaBuilder.GetAreas())
                {
                    area.CurrentColor = System.Windows.Media.Colors.Black;
                }

                foreach (var area in Settings.BluetoothSettings.GetAreas())
                {
                    area.CurrentColor = System.Windows.Media.Colors.Black;
                }
            }

            if (processAda || processBT)
            {
                CaptureEngine?.GetLock(() =>
                {
                    var bm = Settings.CaptureState.Capture;
                    // The frame is locked read-only as 32bpp RGB for the whole update and unlocked
                    // in finally, even if luminosity or area processing throws.
                    var bitmapData = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
                    try
                    {
                        // Luminosity is computed before the areas so the colour processing that
                        // follows uses this frame's smoothed value.
                        ComputeLuminosityMetrics(bitmapData);

                        if (processAda)
                        {
                            UpdateAreas(bitmapData, Settings.AreaBuilder);
                        }

                        if (processBT)
                        {
                            UpdateAreas(bitmapData, Settings.BluetoothSettings);
                        }
                    }
                    finally
                    {
                        bm.UnlockBits(bitmapData);
                    }
                });
            }

            // Suspend is decided separately for each output, from its own setting and the monitor
            // power status. An output that is not being processed is torn down on every tick.
            bool suspend = processAda && Settings.OutputSettings.SceneCorrectionSettings.SuspendLightsWhenMonitorIsOff && this.PluginManager.GetMonitorPowerStatus() == false;

            if (processAda)
            {
                ProcessAdaLight(CaptureEngine, suspend);
            }
            else
            {
                DisposeAdaLight();
            }

            suspend = processBT && Settings.BluetoothSettings.SceneCorrectionSettings.SuspendLightsWhenMonitorIsOff && this.PluginManager.GetMonitorPowerStatus() == false;

            if (processBT)
            {
                ProcessBluetooth(CaptureEngine, suspend);
            }
            else
            {
                DisposeBT();
            }
        }

        private void TriggerFreezeMessage()
        {
            // Reports the freeze state after a freeze action.
            freezeMessage.Trigger(Settings.FreezeCapture ? "Freezed" : "Unfreezed");
        }

        private void TriggerAdaStatusMessage()
        {
            adaStatusMessage.Trigger(Settings.OutputSettings.IsEnabled ? "Adalight enabled" : "Adalight disabled");
        }

        private void TriggerOtherStatusMessage()
        {
            // Reuses the AdaLight status message to report the Bluetooth enabled state.
            adaStatusMessage.Trigger(Settings.BluetoothSettings.IsEnabled ? "Enabled" : "Disabled");
        }

        private void TriggerAdaNightMessage()
        {
            // Any value other than Light is reported as "Dark".
            adaStatusMessage.Trigger(Settings.OutputSettings.SceneCorrectionSettings.DarkModeSelection == DarkModeSelection.Light ? "Light" : "Dark");
        }

        private void TriggerOtherNightMessage()
        {
            adaStatusMessage.Trigger(Settings.BluetoothSettings.SceneCorrectionSettings.DarkModeSelection == DarkModeSelection.Light ? "Light" : "Dark");
        }

        private void UIRefreshTimer_Tick(object sender, EventArgs e)
        {
            // The primary screen size is copied into the settings on every UI tick.
            Settings.ForcedWidth = System.Windows.Forms.Screen.AllScreens.Where(s => s.Primary).FirstOrDefault().Bounds.Width;
            Settings.ForcedHeight = System.Windows.Forms.Screen.AllScreens.Where(s => s.Primary).FirstOrDefault().Bounds.Height;

            if (Settings.ShowRealTimePreview)
            {
                // The preview is refreshed only when it is enabled and an engine exists.
                CaptureEngine?.RefreshPreview();
            }
        }

        private void UpdateAreas(BitmapData bitmapData, IAreaContainer areaBuilder)
        {
            int iWidth = bitmapData.Width;
            int iHeight = bitmapData.Height;
            Rectangle rect = new Rectangle(0, 0, iWidth, iHeight);

            int i = 0;

            // The container's lock is held while its final size is set and all areas are read, so
            // area positions stay consistent with this frame.
            lock (areaBuilder.GetLockObject())
            {
                areaBuilder.SetFinalSize(new Size(iWidth, iHeight));

                foreach (var area in areaBuilder.GetAreas())
                {
                    i++;

                    if (area.ActualPosition.IsCaptureAreaValid(iWidth, iHeight))
                    {
                        // The averaging step is the area size divided by 15 with a minimum of 1,
                        // e.g. a 300x60 area gives 20 and 4. Invalid areas keep their previous
                        // colour.
                        var w = Math.Max(1, area.ActualPosition.Width / 15);
                        var h = Math.Max(1, area.ActualPosition.Height / 15);

                        // WeightedAveragingMode selects the helper's square option.
                        if (Settings.WeightedAveragingMode)
                        {
                            area.CurrentColor = bitmapData.GetAverageColorOfRectangularRegion(area.ActualPosition, h, w, square: true);
                        }
                        else
                        {
                            area.CurrentColor = bitmapData.GetAverageColorOfRectangularRegion(area.ActualPosition, h, w, square: false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Worker loop
        /// </summary>
        private void Worker()
        {
            // Because && binds tighter than ||, Bluetooth being enabled runs this branch even
            // while computerSuspended is set.
            if ((!computerSuspended && Settings.OutputSettings.IsEnabled) || Settings.BluetoothSettings.IsEnabled)
            {
                // While a refresh is still running, no new one starts; processing below then uses
                // the last stored frame.
                if (captureTask is null || captureTask.IsCompleted || captureTask.IsFaulted || captureTask.IsCanceled)
                {
                    captureTask = Task.Run(() =>
                    {
                        try
                        {
                            // A recreate request or disabled capture releases the engine, clears
                            // the request flag and resets the debouncer.
                            if (Settings.RecreateCaptureEngine || !Settings.EnableCaptureEngine)
                            {
                                DisposeCaptureEngine();
                                Settings.RecreateCaptureEngine = false;
                                captureDebouncer.ResetDebounce();
                            }

                            if (CaptureEngine is null)
                            {
                                if (Settings.EnableCaptureEngine)
                                {
                                    CreateCaptureEngine();
                                }
                            }

                            if (CaptureEngine is not null)
                            {
                                // The frame is refreshed unless capture is frozen; a frozen
                                // capture that has no frame yet still fetches one so there is
                                // something to hold.
                                if ((Settings?.CaptureState?.Capture is null) || !Settings.FreezeCapture)
                                {
                                    Settings.CaptureState = CaptureEngine.GetLatestFrame();
                                    Settings.IsCaptureError = false;
                                }

                                CaptureEngine.FreezeCapture = Settings.FreezeCapture;
                            }
                        }
                        catch
                        {
                            // Any failure releases the engine and flags the error; because the
                            // engine is then null, a later tick creates a new one.
                            DisposeCaptureEngine();

                            Settings.IsCaptureError = true;
                        }
                    });
                }

                if (!Settings.EnableCaptureEngine)
                {
                    // A stale preview is cleared while capture is disabled.
                    if (Settings?.CaptureState?.Preview != null)
                    {
                        Settings.CaptureState.Preview = null;
                    }
                }

                // Processing needs both a frame and an engine, except when capture is disabled,
                // where the black-area path runs without one.
                if ((Settings?.CaptureState?.Capture is not null && CaptureEngine is not null) || !Settings.EnableCaptureEngine)
                {
                    ProcessCapture(CaptureEngine);
                }
            }
            else
            {
                // Waits for any running refresh before the engine is disposed, so the engine is
                // not released in the middle of a frame fetch.
                captureTask?.Wait();

                CaptureEngine?.Dispose();
                CaptureEngine = null;

                DisposeAdaLight();
                Settings.IsCaptureError = false;
            }
        }
    }
}
