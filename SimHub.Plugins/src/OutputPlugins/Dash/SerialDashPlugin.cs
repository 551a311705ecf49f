/*
 * Drives serial-connected display and output boards from game telemetry. Each DataUpdate call
 * holds the lock that ResetDash also takes, clears the controller's outputs, and then fills them
 * in again: seven-segment and LCD screens, graphic LCD and OLED templates, the gear matrix, LEDs,
 * tach, boost, speedo and PWM gauges, and motors. It then sends one gear message. Init attaches
 * scanner events, builds the display managers and loads templates before LoadSettings.
 * LoadSettings rebuilds the MultipleSerialDashController through ResetDash, then calls
 * ApplySettings, which re-registers actions and reloads the custom font. File watchers reload
 * templates and actions when template folders change, and End detaches and disposes everything it
 * set up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using ACToolsUtilities.UI;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.Dash.WPFUI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp;
using SimHub.Plugins.OutputPlugins.Nextion;
using SimHub.Plugins.Resources;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.Serial;
using SimHub.Plugins.OutputPlugins;
using SimHub.Plugins.OutputPlugins.Dash;
using SerialDash;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    /// <summary>
    /// Plugin entry point for serial boards. Init sets the static Instance and End clears it, so
    /// other code reaching the plugin through Instance sees null once the plugin has ended.
    /// </summary>
    [PluginDescription("Arduino support for RGB leds, I2C LCD, TM1638, motor/fans boards and many more.")]
    [PluginAuthor("SimHub")]
    [PluginName("Arduino")]
    [CertifiedPlugin]
    [AutoEnablebyDefaultPlugin]
    public class SerialDashPlugin : IOutputPlugin, IPlugin, IDataPlugin, IWPFSettings, IMainMenu, IWPFSettingsV2, ISettingPlugin, INotifyPropertyChanged, IAsyncEnd, ILimitedUIWidth
    {
        #region Sync disabled state
        /// <summary>
        /// Holds the DeviceEnabled value saved by TemporaryDisableDevices; null means no temporary
        /// disable is pending. Because the save uses ??, repeated disables keep the first saved
        /// value. For example: enabled true, disable (saves true, sets false), disable again (saved
        /// value stays true), restore (back to true).
        /// </summary>
        private bool? lastDisabledState;

        /// <summary>
        /// Used as the number of partN.ini files probed per template folder, as the argument when
        /// saving settings, and as the last entry of the default ModuleLogicalMap.
        /// </summary>
        public const int MaxScreens = 10;

        /// <summary>
        /// Restore all device in their last known disabled state
        /// </summary>
        public void RestoreDisabledDevicesState()
        {
            // When no disable is pending, DeviceEnabled is left unchanged. Resetting the saved
            // value to null lets a later TemporaryDisableDevices save a fresh state.
            Settings.DeviceEnabled = lastDisabledState ?? Settings.DeviceEnabled;
            lastDisabledState = null;
        }

        /// <summary>
        /// Temporarily disable all devices in DashController
        /// </summary>
        public void TemporaryDisableDevices()
        {
            // Only the first call of a disable/restore pair records the state, so nested temporary
            // disables still restore what was there before the first one.
            lastDisabledState = lastDisabledState ?? Settings.DeviceEnabled;
            Settings.DeviceEnabled = false;
        }

        #endregion
        #region Custom font

        /// <summary>
        /// A null customFont means the matrix uses the built-in font. customFontName records which
        /// Settings.CustomFont value was last processed, so the font file is read only when that
        /// name changes.
        /// </summary>
        Dictionary<string, MatrixChar> customFont;
        string customFontName;
        #endregion

        #region Sync dash aspects

        DisplayManager_GLCD GLCDManager;
        DisplayManager_GLCD OLEDManager;
        List<GLCDTemplating.GLCDTemplate> GLCDTemplates;
        List<GLCDTemplating.GLCDTemplate> OLEDTemplates;
        /// <summary>
        /// Keyed by template root directory, so LoadGlcdTemplates creates at most one watcher per
        /// root even though it runs again on every watched change.
        /// </summary>
        Dictionary<string, FileSystemWatcher> fswTemplates = new Dictionary<string, FileSystemWatcher>();
        SerialDashPluginProperties properties = new SerialDashPluginProperties();
        /// <summary>
        /// Started is set once per DataUpdate from the redline flag. Blink is read by
        /// GetCustomMessage, and the blinker is also passed to BlinkCache in DisplayMatrix to
        /// decide whether the matrix is drawn.
        /// </summary>
        Blinker RpmBlink = new Blinker();
        DisplayManager_SevenSegment sevSegManager;

        public string LeftMenuTitle
        {
            get { return null; }
        }

        #endregion

        #region settings
        /// <summary>
        /// Set in Init and set back to null in End.
        /// </summary>
        public static SerialDashPlugin Instance;
        /// <summary>
        /// Set by End. DataUpdate returns at once when it is set, and a frame already past that
        /// check goes to FakeSend instead of Send.
        /// </summary>
        internal bool stopping;
        /// <summary>
        /// Evaluates each PDashSettings.CustomProtocol formula into the controller's
        /// UserProtocolMessage, with an empty string as the default.
        /// </summary>
        private SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon.IFormulaEngine ncalcEngine = new SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon.NCalcEngineBase(); // For TachCustomOutputProtocol support
        private MultipleSerialDashController dashController;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public DisplayManager_SevenSegment SevSegManager
        {
            get { return sevSegManager; }
            set
            {
                if (Equals(sevSegManager, value))
                {
                    return;
                }
                sevSegManager = value;
                OnPropertyChanged();
            }
        }
        public SerialDash.MultipleSerialDashController DashController
        {
            get { return dashController; }
            set
            {
                if (Equals(dashController, value))
                {
                    return;
                }
                dashController = value;
                OnPropertyChanged();
            }
        }

        private PluginManager currentPluginManager;
        public PluginManager PluginManager
        {
            get { return currentPluginManager; }
            set
            {
                if (Equals(currentPluginManager, value))
                {
                    return;
                }
                currentPluginManager = value;
                OnPropertyChanged();
                // MultipleUsbSettingsPath and SettingsPath are both computed from PluginManager,
                // so bound UI is told they changed as well.
                OnPropertyChanged("MultipleUsbSettingsPath");
                OnPropertyChanged("SettingsPath");
            }
        }
        private SerialDashPluginSettings settings;
        public SerialDashPluginSettings Settings
        {
            get { return settings; }
            // Replaced only by LoadSettings. Everything else in this class mutates the existing
            // settings object.
            private set
            {
                if (Equals(settings, value))
                {
                    return;
                }
                settings = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region controls
        private SimHub.Plugins.OutputPlugins.Dash.WPFUI.SettingsControlWPF settingsControl;
        public SimHub.Plugins.OutputPlugins.Dash.WPFUI.SettingsControlWPF settingsControlWPF
        {
            get { return settingsControl; }
            set
            {
                if (Equals(settingsControl, value))
                {
                    return;
                }
                settingsControl = value;
                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Both 80-slot arrays are only read in this class: SetMotorsOutput hands them to the
        /// controller when a connected device reports motors.
        /// </summary>
        internal static int[] Vibrations = new int[80];
        internal static int?[] Wind = new int?[80];

        private PluginMessage rgbBrightnessMessage;
        public String MultipleUsbSettingsPath
        {
            get
            {
                // Read by LoadSettings only as a fallback source when the main settings carry no
                // MultipleArduinoSettings.
                return this.PluginManager.GetCommonStoragePath("MultipleUsb.json");
            }
        }

        private String SettingsPath
        {
            get
            {
                // Shared by LoadSettings and SaveSettings, so both use the same versioned settings
                // file.
                return this.PluginManager.GetCommonStoragePath("SerialDashPlugin.json");
            }
        }



        public int Priority
        {
            get
            {
                return 4;
            }
        }

        public string IconName
        {
            get
            {
                return "Usb";
            }
        }

        public System.Windows.Media.ImageSource PictureIcon
        {
            get
            {
                return TaltaZa.Extensions.Images.ToIcon(PluginIcons.arduino_png);
            }
        }
        public PluginMessage RGBBrightnessMessage
        {
            get { return rgbBrightnessMessage; }
            private set
            {
                if (Equals(rgbBrightnessMessage, value))
                {
                    return;
                }
                rgbBrightnessMessage = value;
                OnPropertyChanged();
            }
        }

        private bool screenListVisible;
        public event EventHandler<ScanStatus> ScanStarted;
        public event EventHandler<EventArgs> FullScanEnded;

        /// <summary>
        /// When true, DataUpdate runs seven-segment screen selection even with devices disabled or
        /// absent, so each screen's IsActive flag still follows the chosen screen.
        /// </summary>
        public bool ScreenListVisible
        {
            get { return screenListVisible; }
            internal set
            {
                if (this.screenListVisible == value) return;
                this.screenListVisible = value;
                OnPropertyChanged();
            }
        }

        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Created once in Init with a one-second interval. Each tick runs UpdateDevicesStatus on
        /// the dispatcher thread that created the timer.
        /// </summary>
        public DispatcherTimer DispatcherTimer
        {
            get { return dispatcherTimer; }
            private set
            {
                if (Equals(dispatcherTimer, value))
                {
                    return;
                }
                dispatcherTimer = value;
                OnPropertyChanged();
            }
        }



        /// <summary>
        /// This directive is used to copy modified settings into arduino plugins
        /// </summary>
        public void ApplySettings(bool save = true)
        {
            // ToList gives the controller its own list, so edits to ModuleLogicalMap reach the
            // controller only on the next ApplySettings. Actions are then re-registered because
            // the screen list and templates may have changed, and the font is reloaded in case its
            // name changed.
            DashController.ScreenMap = Settings.ModuleLogicalMap.ToList();

            CreateActions(this.PluginManager);

            LoadCustomFont();

            if (save)
            {
                this.SaveSettings();
            }
        }



        /// <summary>
        /// Fonts are looked up relative to the working directory as
        /// MatrixFonts\&lt;name&gt;.matrixfont. A missing file sets customFont to null, so the
        /// built-in font is used. The name is recorded either way, so a missing file is not checked
        /// again every frame until the name changes.
        /// </summary>
        private void LoadCustomFont()
        {
            if (customFontName != Settings.CustomFont)
            {
                if (File.Exists("MatrixFonts\\" + Settings.CustomFont + ".matrixfont"))
                {
                    customFont = DashFonts.GetFontFromFile("MatrixFonts\\" + Settings.CustomFont + ".matrixfont");
                    Logging.Current.Debug("Matrix custom font " + Settings.CustomFont + " loaded");
                }
                else
                {
                    customFont = null;
                }
                customFontName = Settings.CustomFont;
            }
        }
        public void SetScanMode()
        {
            // The delegate reads Settings.ScanMode each time it is invoked, so scan-mode edits
            // take effect without another call. This runs on every DataUpdate and at the start of
            // each ResetDash.
            SerialPortHelper.ScanModeDelegate = () => Settings.ScanMode;
            SerialPortHelper.BlackList = Settings.BlackList;
            SerialPortHelper.WhiteList = Settings.WhiteList;
            ComportScanner.Instance.MaximumFailures = Settings.MaximumFailures;

        }
        #region IDataPlugin implementation


        /// <summary>
        /// Called one time per gamedata sample
        /// </summary>
        /// <param name="pluginManager"></param>
        /// <param name="data"></param>
        public void DataUpdate(PluginManager pluginManager, ref GameReaderCommon.GameData data)
        {
            // End has set stopping; nothing more is written to the controller once the plugin is
            // ending.
            if (stopping)
            {
                return;
            }

            // The interned literal is the same object that ResetDash locks. Because of this,
            // building a frame and replacing DashController never interleave, and the controller
            // cannot become null between the steps below.
            lock (string.Intern("ResetDash"))
            {
                SetScanMode();

                //Shared Properties
                properties.DisplayIntensity.Value = Settings.ModuleSettings.MainIntensity;
                // Custom Font for matrix
                this.LoadCustomFont();
                // Custom font end

                // Reset dashes before writing a new state
                DashController.ClearText(); // Segments, I2C, and maybe LCD.
                // Every output is reset first. Each later step writes only what it needs, so
                // anything not written this frame stays blank or off.
                DashController.SetLedsColor(LedColor.Off); // Tm1638 Leds
                DashController.SetRGBLedColor(Color.Black); // Rgb Led

                // RPM Blink
                BlinkCache blinkCache = new BlinkCache();

                // 7 Segments and serial panel management! Attention there is a foreach for 7 segments
                // 7seg and I2C Visual main display refresh
                TextScreen screenToDisplay = null;
                // Screen selection is needed for the UI list or for any connected device with
                // TM1638 modules, simple modules or an I2C LCD. Otherwise screenToDisplay stays
                // null.
                if (ScreenListVisible || 
                       (Settings.DeviceEnabled && 
                        DashController.ConnectedDevices.Any(i => i != null && (i.TM1638ModulesCount > 0 || i.SimpleModuleCount > 0 || i.HasI2CLcd)))
                    )
                {
                    // Only screens allowed for the current game are offered. The returned screen
                    // becomes the active one at the IsActive loop below.
                    screenToDisplay = this.SevSegManager.ShowDisplay(data.GameRunning, Settings.Screens.Where(j => j.IsAllowed(pluginManager.GameName)), Settings.AnnounceTime, DashController);
                }

                if (Settings.DeviceEnabled)
                {

                    // The RPM percentage is forced to 0 when no game is running, so the matrix RPM
                    // shape shows empty out of game.
                    DisplayMatrix(ref data, blinkCache, data?.GameRunning == true ? data?.NewData?.CarSettings_CurrentDisplayedRPMPercent ?? 0 : 0);

                    // GLCD and OLED 
                    if (DashController != null && DashController.GLCDCount > 0)
                    {
                        // Each graphic manager runs only when the controller reports at least one
                        // display of its kind.
                        GLCDManager.ShowDisplay(data.GameRunning, GLCDTemplates, Settings.AnnounceTime, DashController);
                    }

                    if (DashController != null && DashController.OLEDCount > 0)
                    {
                        OLEDManager.ShowDisplay(data.GameRunning, OLEDTemplates, Settings.AnnounceTime, DashController);
                    }
                }

                foreach (var screen in Settings.Screens)
                {
                    // Exactly the chosen screen is marked active and every other screen is
                    // cleared. When no screen was chosen, all of them end up inactive.
                    screen.IsActive = screen == screenToDisplay;
                }

                // RPM Blink state propagation
                RpmBlink.Started = data.GameRunning && data.NewData.CarSettings_RPMRedLineReached > 0.0;

                // Editor-driven outputs (RGB LEDs, TM1638 LEDs, RGB matrix) are written after the
                // reset above, so they overwrite the cleared state.
                if (Settings.DeviceEnabled)
                {
                    // RPM Editor
                    ShowEditorRGBLEDS();
                    ShowEditorTM1638LEDS();
                    ShowEditorRGBMatrix();
                }

                if (DashController != null)
                {
                    foreach (var controllerSetting in DashController.Settings)
                    {
                        PDashSettings p = controllerSetting as PDashSettings;
                        if (p != null)
                        {
                            // For a device whose name matches and with native gear support
                            // enabled, the user message is the gear indicator string. Every other
                            // PDashSettings device gets its custom protocol formula evaluated
                            // instead.
                            if (Settings.EnableNerzhulGearIndicatorNativeSupport && controllerSetting.Controller.ConnectedDevice?.DeviceName == "Nerzhul Gear")
                            {
                                SetNerzhulGearIndicator(data, controllerSetting);
                            }
                            else
                            {
                                controllerSetting.Controller.UserProtocolMessage = ncalcEngine.ParseValueOrDefault(p.CustomProtocol, "");
                            }
                        }
                    }
                }

                // Tach value control
                SetDashTachValue(ref data);

                // Dash Boost value control
                SetDashBoostValue(ref data);

                // Dash Speedo value _control
                SetDashspeedoValue(ref data);

                // Fuel gauge output
                var currentData = data; // a ref parameter can't be read in the lambdas
                // The fuel, temperature and consumption gauges share one mapping routine.
                // Temperature falls back to 80 when the game reports no positive water
                // temperature, and consumption always feeds 0 as its reading.
                SetDashPWMValue(ref data, Settings.FuelGaugeSettings, () => currentData.NewData.FuelPercent, v => DashController.Fuel = v);

                // Temperature gauge output
                SetDashPWMValue(ref data, Settings.TempGaugeSettings, () => currentData.NewData.WaterTemperature > 0 ? currentData.NewData.WaterTemperature : 80, v => DashController.Temp = v);

                // Consumption gauge output
                SetDashPWMValue(ref data, Settings.ConsGaugeSettings, () => 0, v => DashController.Consumption = v);

                // Motors control
                SetMotorsOutput();

                byte[] customMessage = GetCustomMessage(ref data);

                // The frame is built even when devices are disabled, so previews and state stay
                // current. Only the last step differs: FakeSend receives the message instead of
                // Send.
                if (!stopping && Settings.DeviceEnabled)
                {
                    DashController.Send(customMessage);
                }
                else
                {
                    // Simulate sending the data...
                    DashController.FakeSend(customMessage);
                }
            }
        }

        private void SetNerzhulGearIndicator(GameData data, DashSettings s)
        {
            if (Settings.EnableNerzhulGearIndicatorRedlineBlink)
            {
                // The message is '<gear>;1;0;'. At redline the gear is replaced by B during the
                // first 200 ms of every 400 ms of wall-clock time. For example, a time of day of
                // 1,234,150 ms gives a remainder of 150, which is under 200, so the message is
                // B;1;0;. Without game data the gear falls back to N.
                s.Controller.UserProtocolMessage = $"{(data.NewData?.CarSettings_RPMRedLineReached>0 && DateTime.Now.TimeOfDay.TotalMilliseconds%400<200? "B": data.NewData?.Gear??"N")};{1};0;";
            }
            else
            {
               s.Controller.UserProtocolMessage = $"{data.NewData?.Gear ?? "N"};{1};0;";
            }
        }

        private void SetMotorsOutput()
        {
            // Motor values go out only if at least one connected device reports motors.
            if (DashController.ConnectedDevices.Any(i => i != null && i.MotorsCount > 0))
            {
                DashController.SetMotorOutputs(Wind, Vibrations);
            }
        }

        private void ShowEditorRGBLEDS()
        {
            if (DashController.ConnectedDevices.Any(i => i != null && i.RGBLedsCount > 0))
            {
                // Color i of the driver result is written to RGB LED i, so the result's length
                // decides how many LEDs are set.
                var r = Settings.RGBLedsDriver.GetResult(null);
                for (int i = 0; i < r.Length; i++)
                {
                    DashController.SetRGBLedColor(i, r[i]);
                }

                // Current LED layout profile name
                properties.CurrentLedLayout.Value = Settings.RGBLedsDriver.Settings.CurrentProfile?.Name;
                // Brightness of the current profile's effective preset, truncated to an int. It is
                // 0 when there is no profile or preset.
                properties.RGBIntensity.Value = (int)(Settings.RGBLedsDriver.Settings.CurrentProfile?.EffectiveGlobalBrightnessPreset?.Brightness ?? 0);
            }
        }

        private void ShowEditorTM1638LEDS()
        {
            if (DashController.ConnectedDevices.Any(i => i != null && i.TM1638ModulesCount > 0))
            {
                var r = Settings.TM1638LedsDriver.GetResult(null);
                for (int i = 0; i < r.Length; i++)
                {
                    // TM1638 LEDs are addressed as 8 per module. For example, index 13 becomes
                    // module 1, LED 5.
                    DashController.SetLedColor(i / 8, i % 8, Convert(r[i]));
                }
            }
        }

        private void ShowEditorRGBMatrix()
        {
            // RGB Matrix
            foreach (var controllerSetting in DashController.Settings)
            {
                PDashSettings p = controllerSetting as PDashSettings;
                if (p != null)
                {
                    if (controllerSetting.Controller.ConnectedDevice?.HasRGBMatrix == true)
                    {
                        // TargetRGBMatrix is one-based in settings while the driver takes a
                        // zero-based index, so a setting of 1 asks for matrix 0.
                        var matrixResult = Settings.RGBMatrixDriver.GetResult(p.TargetRGBMatrix - 1, p.Rotation);
                        p.Controller.SetRgbMatrixContent(matrixResult.ToList());
                    }
                }
            }
        }

        private LedColor Convert(Color color)
        {
            // The comparison is on the full ARGB value, so only exactly Color.Green (0,128,0) or
            // Color.Red give a lit LED. Any other color, including (0,255,0), maps to Off.
            if (color.ToArgb() == Color.Green.ToArgb())
            {
                return LedColor.Green;
            }

            if (color.ToArgb() == Color.Red.ToArgb())
            {
                return LedColor.Red;
            }

            return LedColor.Off;
        }

        private void SetDashspeedoValue(ref GameData data)
        {
            // In test mode, Max and Min write their configured outputs directly. Any other
            // non-None test mode returns without writing Speedo, leaving the previous value.
            if (Settings.SpeedoTestMode != TestMode.None)
            {
                // Test modes
                if (Settings.SpeedoTestMode == TestMode.Max)
                {
                    DashController.Speedo = (int)Settings.SpeedoMaxValueOutput;
                }

                if (Settings.SpeedoTestMode == TestMode.Min)
                { DashController.Speedo = (int)Settings.SpeedoMinValueOutput; }

                return;
            }


            // General operation mode
            if (data.GameRunning && data.NewData != null)
            {
                // With this option enabled, speeds below SpeedoMinValue send 0 rather than the
                // mapped minimum output.
                if (Settings.DisableSpeedoOutputWhenUnderMinimum && data.NewData.SpeedLocal < Settings.SpeedoMinValue)
                {
                    DashController.Speedo = 0;
                    return;
                }
                // Linear mapping of local speed onto the output range. For example, with speed
                // range 0–200, output range 0–1000 and a speed of 50, the output is 250.
                DashController.Speedo = (int)MathExtensions.Map(data.NewData.SpeedLocal, Settings.SpeedoMinValue, Settings.SpeedoMaxValue, Settings.SpeedoMinValueOutput, Settings.SpeedoMaxValueOutput, true);
                return;
            }

            // Power off mode
            if (Settings.DisableSpeedoOutputWhenUnderMinimum)
            {
                // Out of game the needle goes to 0 when the below-minimum cutoff is enabled;
                // otherwise it goes to the minimum output.
                DashController.Speedo = 0;
                return;
            }

            DashController.Speedo = (int)Settings.SpeedoMinValueOutput;
        }
        private void SetDashBoostValue(ref GameData data)
        {
            if (Settings.BoostTestMode != TestMode.None)
            {
                if (Settings.BoostTestMode == TestMode.Max)
                {
                    // Test outputs are bounded to 0–255 here. For example, 300 becomes 255 and -5
                    // becomes 0.
                    DashController.Boost = Math.Max(0, Math.Min(255, (int)Settings.BoostMaxValueOutput));
                }

                if (Settings.BoostTestMode == TestMode.Min)
                {
                    DashController.Boost = Math.Max(0, Math.Min(255, (int)Settings.BoostMinValueOutput));
                }

                if (Settings.BoostTestMode == TestMode.Zero)
                {
                    DashController.Boost = Math.Max(0, Math.Min(255, (int)Settings.BoostZeroOutput));
                }
                return;
            }

            // General operation mode
            if (data.GameRunning && data.NewData != null)
            {
                // For the game name checked here, a MaxTurbo below 1.2 is not accepted as a turbo
                // range. For every other game, any MaxTurbo passes this check.
                var tempValidRfactor2 = data.GameName == "RFactor2" ? data.NewData.MaxTurbo >= 1.2 : true; // Ignore rFactor2 turbo small values in MaxTurbo
                // The boost source is chosen by precedence: turbo pressure when MaxTurbo is valid
                // (above 0 and below 10000), otherwise engine torque when MaxEngineTorque is
                // positive, otherwise throttle on a 0–100 scale.
                if (data.NewData.MaxTurbo > 0 && data.NewData.MaxTurbo < 10000 && tempValidRfactor2)
                {
                    // Full range maps 0–MaxTurbo onto 0–BoostMaxValueOutput; for example, MaxTurbo
                    // 2.0, Turbo 1.0 and a max output of 200 give 100. Otherwise the configured
                    // BoostMaxValue is the top of the input range and BoostZeroOutput is the
                    // bottom of the output range.
                    if (Settings.BoostUseFullRange)
                    {
                        DashController.Boost = (int)MathExtensions.Map(data.NewData.Turbo, 0, data.NewData.MaxTurbo, 0, Settings.BoostMaxValueOutput, true);
                    }
                    else
                    {
                        DashController.Boost = (int)MathExtensions.Map(data.NewData.Turbo, 0, Settings.BoostMaxValue, Settings.BoostZeroOutput, Settings.BoostMaxValueOutput, true);
                    }
                    return;
                }

                // Torque is used as the boost substitute, with the same full-range and zero-output
                // rules as the turbo branch.
                if (data.NewData.MaxEngineTorque > 0)
                {
                    if (Settings.BoostUseFullRange)
                    {
                        DashController.Boost = (int)MathExtensions.Map(data.NewData.EngineTorque, 0, data.NewData.MaxEngineTorque, 0, Settings.BoostMaxValueOutput, true);
                    }
                    else
                    {
                        DashController.Boost = (int)MathExtensions.Map(data.NewData.EngineTorque, 0, data.NewData.MaxEngineTorque, Settings.BoostZeroOutput, Settings.BoostMaxValueOutput, true);
                    }
                    return;
                }

                // Last fallback: throttle percentage mapped the same way, so every running game
                // with data produces some boost value.
                if (Settings.BoostUseFullRange)
                {
                    DashController.Boost = (int)MathExtensions.Map(data.NewData.Throttle, 0, 100, 0, Settings.BoostMaxValueOutput, true);
                }
                else
                {
                    DashController.Boost = (int)MathExtensions.Map(data.NewData.Throttle, 0, 100, Settings.BoostZeroOutput, Settings.BoostMaxValueOutput, true);
                }
                return;
            }

            // Power off mode
            if (Settings.BoostUseFullRange)
            {
                DashController.Boost = 0;
                return;
            }

            // Out of game, the zero-output position is used unless full range is on, in which case
            // the output is 0.
            DashController.Boost = (int)Settings.BoostZeroOutput;
        }

        /// <summary>
        /// Works in two stages. First it finds a value in MinValue–MaxValue; then it maps that
        /// value onto MinValueOutput–MaxValueOutput. Both stages are stored on the gauge settings
        /// as CurrentValue and CurrentOutput before setResult pushes the output to the controller.
        /// </summary>
        private static void SetDashPWMValue(ref GameData data, PWMGaugeSettings gsetting, Func<double> getValue, Action<int> setResult)
        {
            double intermediate = 0.0;
            if (gsetting.TestMode)
            {
                // Test percent is mapped onto the value range. For example, a value range of
                // 0–100, a test percent of 25 and an output range of 0–255 give a value of 25 and
                // an output of 63 after the int cast.
                intermediate = MathExtensions.Map(gsetting.TestPercent, 0, 100, gsetting.MinValue, gsetting.MaxValue, true);
            }
            else
            {

                if (data.GameRunning)
                {
                    intermediate = MathExtensions.Map(getValue(), gsetting.MinValue, gsetting.MaxValue, gsetting.MinValue, gsetting.MaxValue, true);
                }
                else
                {
                    // Out of game the gauge rests at MinValue, which maps to MinValueOutput.
                    intermediate = gsetting.MinValue;
                }
            }

            gsetting.CurrentValue = intermediate;
            // The int cast truncates. For example, a mapped 63.75 is sent as 63.
            int val = (int)MathExtensions.Map(intermediate, gsetting.MinValue, gsetting.MaxValue, gsetting.MinValueOutput, gsetting.MaxValueOutput, true);

            gsetting.CurrentOutput = val;

            setResult(val);

        }

        private void SetDashTachValue(ref GameData data)
        {
            // The cylinder count sent to the controller is at least 1, so a zero or negative
            // setting becomes 1.
            DashController.TachCylinders = Math.Max(Settings.TachCylinders, 1);

            // Any positive testing value overrides the live RPM completely.
            if (Settings.TachTestingValue > 0)
            {
                DashController.Rpm = Settings.TachTestingValue;
                return;
            }

            if (data.GameRunning && data.NewData != null)
            {
                if (Settings.TachUseFullRange)
                {
                    // The start point is TachStartRPMPercent of the car's max RPM; for example,
                    // 20% of 8000 gives 1600. The Offset result is then scaled by TachMaxkRPM
                    // thousands, so a result of 0.5 with TachMaxkRPM 8 gives 4000.
                    DashController.Rpm = (int)(MathExtensions.Offset(Settings.TachStartRPMPercent * data.NewData.CarSettings_MaxRPM / 100, data.NewData.CarSettings_MaxRPM, data.NewData.Rpms, true) * Settings.TachMaxkRPM * 1000);
                }
                else
                {
                    // Without full range the raw engine RPM is sent, with negative readings
                    // floored to 0.
                    DashController.Rpm = (int)Math.Max(0, data.NewData.Rpms);
                }
            }
            else
            {
                DashController.Rpm = 0;
            }

        }

        #endregion

        #region dash plugin management

        /// <summary>
        /// This plugin can be stop and start independently
        /// </summary>
        /// <param name="pluginManager"></param>
        public void End(PluginManager pluginManager)
        {
            // End drivers properly
            Settings.RGBMatrixDriver.Dispose();
            // Shutdown order matters: the LED and matrix drivers are disposed first, then the
            // handlers on the static scanner are detached so it no longer calls into this
            // instance, and only then are watchers and the controller released.
            Settings.RGBLedsDriver.Dispose();
            Settings.TM1638LedsDriver.Dispose();

            ComportScanner.Instance.ScanSarted -= this.Dash_ScanSarted;
            ComportScanner.Instance.FullScanEnded -= this.ComportScanner_FullScanEnded;

            ComportScanner.Instance.CanBeScanned -= this.SerialDashController_CanBeScanned;

            ComportScanner.Instance.DebugMessageArrived -= this.Instance_DebugMessageArrived;

            ComportScanner.Instance.ScanFailed -= SerialDashController_ScanFailed;

            // From here on, DataUpdate returns at once, and any frame still being built is routed
            // to FakeSend.
            stopping = true;
            foreach (var watcher in fswTemplates)
            {
                watcher.Value.Dispose();
            }

            if (DashController != null)
            {
                this.DashController.End();
                this.DashController = null;
            }

            this.SevSegManager.Dispose();

            Instance = null;
        }

        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            // A new control is made on each call, bound to this plugin so its bindings follow the
            // properties that raise PropertyChanged.
            settingsControlWPF = new SimHub.Plugins.OutputPlugins.Dash.WPFUI.SettingsControlWPF();
            settingsControlWPF.DataContext = this;
            return settingsControlWPF;
        }

        private void SerialDashController_ScanFailed(object sender, string e)
        {
            // The event argument is the port name. The warning flag is raised only for a CH340
            // port flagged with a known driver incompatibility; an unknown port does nothing.
            var description = SerialPortDescriptionHelper.GetSerialPort(e);
            if (description != null)
            {
                // We show the warning only if known driver incompatibility
                if (description.IsCH340 && description.KnownDriverIncompatibility)
                {
                    CH340WarningSettings.Instance.ShowCH340GWarning = true;
                }

            }
        }

        public void Init(PluginManager pluginManager)
        {

            // Scanner handlers are attached before the controller exists, so the Nextion busy
            // check and scan notifications are in place for the first scan started by ResetDash.
            ComportScanner.Instance.CanBeScanned += this.SerialDashController_CanBeScanned;
            ComportScanner.Instance.ScanSarted += this.Dash_ScanSarted;
            ComportScanner.Instance.FullScanEnded += this.ComportScanner_FullScanEnded;


            ComportScanner.Instance.DebugMessageArrived += this.Instance_DebugMessageArrived;

            ComportScanner.Instance.ScanFailed += SerialDashController_ScanFailed;

            // Ok, nothing is started
            Instance = this;
            // The managers and both template lists must exist before LoadSettings, because
            // LoadSettings ends in ApplySettings and CreateActions, which use them.
            SevSegManager = new DisplayManager_SevenSegment(pluginManager);
            // Initialise graphic LCD management
            GLCDManager = new DisplayManager_GLCD(pluginManager);
            OLEDManager = new DisplayManager_GLCD(pluginManager);
            GLCDTemplates = this.LoadGlcdTemplates();
            OLEDTemplates = this.LoadGlcdTemplates("OLEDTemplate");

            // Load settings
            LoadSettings();

            // Buttons inputs.
            for (int i = 0; i < 20; i++)
            {
                foreach (Buttons button in Enum.GetValues(typeof(Buttons)))
                {
                    // Registers inputs SCREEN0_<BUTTON> through SCREEN19_<BUTTON> in upper case
                    // for every Buttons value. DashController_TM1638_ButtonChanged builds the same
                    // names when a button changes.
                    pluginManager.AddInput(("SCREEN" + i + "_" + button).ToUpper(), typeof(SerialDashPlugin));
                }
            }

            // Shared !!!

            pluginManager.AttachProperty("RGBIntensity", typeof(SerialDashPlugin), properties.RGBIntensity);
            pluginManager.AddProperty("RPMStartOffset", typeof(SerialDashPlugin), typeof(double));
            // Settings Changed Event

            pluginManager.AddEvent("RPMStartOffsetChanged", typeof(SerialDashPlugin));

            // Blink Trigger Ratio changed event
            pluginManager.AttachEvent("BlinkTriggerRatioChanged", typeof(SerialDashPlugin), properties.BlinkTriggerRatioChanged);


            pluginManager.AttachProperty("DisplayIntensity", typeof(SerialDashPlugin), properties.DisplayIntensity);
            pluginManager.AddEvent("DisplayIntensityChanged", typeof(SerialDashPlugin));

            pluginManager.AddEvent("RGBIntensityChanged", typeof(SerialDashPlugin));

            // Current LED layout

            pluginManager.AttachProperty("CurrentLedLayout", typeof(SerialDashPlugin), properties.CurrentLedLayout);
            pluginManager.AddEvent("CurrentLedLayoutChanged", typeof(SerialDashPlugin));

            // Devices status update


            if (DispatcherTimer == null)
            {
                // The timer is created only when none exists yet.
                DispatcherTimer = new DispatcherTimer();
                DispatcherTimer.Interval = TimeSpan.FromMilliseconds(1000);
                DispatcherTimer.IsEnabled = true;
                DispatcherTimer.Tick += this.UpdateDevicesStatus;
            }

        }

        private void Instance_DebugMessageArrived(DeviceDetails details, string message)
        {
            // CR and LF are trimmed from both ends for the log only. The untrimmed message is
            // passed on to the plugin manager.
            Logging.Current.Info("Arduino debug message :" + message.Trim(new char[] { '\r', '\n' }));
            this.PluginManager?.RaiseArduinoMessage(details, message);
        }

        /// <summary>
        /// Update the list of Connected devices for UI display
        /// </summary>
        private void UpdateDevicesStatus(object sender, EventArgs e)
        {
            // ResetDash can run on a pool thread and set DashController to null, so the controller
            // is read once into a local and used for the rest of the tick.
            var multipleDashController = this.DashController;
            if (multipleDashController != null)
            {
                foreach (var s in Settings.MultipleArduinoSettings)
                {
                    // In multiple mode each configured entry is matched to the connected device
                    // with the same name and unique id and a non-null port. In single mode every
                    // entry's device is cleared.
                    s.ConnectedDevice = this.Settings.MultipleUsbEnabled ? multipleDashController.ConnectedDevices.FirstOrDefault(i => i != null && i.PortName != null && i.DeviceName == s.deviceName && s.deviceUniqueId == i.UniqueId) : null;
                }

                // Single mode shows the first connected device that has a port. The displayed name
                // falls back to Scanning ... when there is none.
                Settings.SingleArduinoSettings.ConnectedDevice = this.Settings.MultipleUsbEnabled == false ? multipleDashController.ConnectedDevices.FirstOrDefault(i => i != null && i.PortName != null) : null;
                Settings.SingleArduinoSettings.deviceName = Settings.SingleArduinoSettings.ConnectedDevice?.DeviceName ?? "Scanning ...";


                // Running totals give each entry the ranges that follow the previous entries. For
                // example, a first entry with 2 motors and a second with 4 describe Motors from 1
                // to 2 and Motors from 3 to 6. An entry with no counts gets an empty description.
                int lastMotorIndex = 0;
                int lastLedIndex = 0;
                int lastDisplayIndex = 0;
                foreach (var s in Settings.MultipleArduinoSettings)
                {
                    List<string> parts = new List<string>();
                    if (s.Motors > 0)
                    {
                        parts.Add($"Motors from {lastMotorIndex + 1} to {lastMotorIndex + s.Motors}");
                    }

                    if (s.RgbLeds > 0)
                    {
                        parts.Add($"RGB Leds from {lastLedIndex + 1} to {lastLedIndex + s.RgbLeds}");
                    }

                    if (s.displayModules > 0)
                    {
                        parts.Add($"7seg/LCD from {lastDisplayIndex+ 1} to {lastDisplayIndex + s.displayModules}");
                    }

                    s.MapDecription = string.Join(", ", parts);

                    lastMotorIndex += s.Motors;
                    lastLedIndex += s.RgbLeds;
                    lastDisplayIndex += s.displayModules;
                    
                }
            }
        }

        private void SerialDashController_CanBeScanned(object sender, SerialDashController.ScanArgs e)
        {
            // A port already configured by the Nextion plugin is reported as busy, with the reason
            // Nextion, for the scanner.
            if (NextionPlugin.Instance != null)
            {
                if (NextionPlugin.Instance.IsConfigured(e.ComPort))
                {
                    e.PortIsBusy = true;
                    e.BusyReason = "Nextion";
                }
            }
        }

        private void ComportScanner_FullScanEnded(object sender, EventArgs e)
        {
            // Re-raised with this plugin as the sender and null arguments.
            this.FullScanEnded?.Invoke(this, null);
        }

        /// <summary>
        /// Reset the dash(es) with new settings
        /// </summary>
        internal void ResetDash()
        {
            // Scan settings are applied before taking the lock. The lock then keeps DataUpdate out
            // while the controller is replaced.
            this.SetScanMode();
            lock (string.Intern("ResetDash"))
            {

                if (DashController != null)
                {
                    // DashController is cleared before the old controller is ended and its
                    // handlers removed, so nothing picks up the controller while it shuts down.
                    var controller = DashController;
                    DashController = null;
                    controller.End();
                    controller.TM1638_ButtonChanged -= DashController_TM1638_ButtonChanged;
                    controller.AdditionalButtonChanged -= Dash_AdditionalButtonChanged;
                    controller.EncoderPositionChanged -= DashController_EncoderPositionChanged;
                    controller.EncoderButtonChanged -= DashController_EncoderButtonChanged;
                }

                DashController = null;


                // Multiple or single dash?
                if (this.Settings.MultipleUsbEnabled && this.Settings.MultipleArduinoSettings != null && this.Settings.MultipleArduinoSettings.Count > 0)
                {
                    // Multiple mode is used only with a non-empty device list. Otherwise the
                    // single-device branch below runs.
                    var arduinoSettings = this.Settings.MultipleArduinoSettings.JsonClone().Cast<SerialDash.DashSettings>().ToList();

                    // When the plugin-level switch is off, every entry in the list handed to the
                    // new controller starts disabled.
                    if (!this.Settings.DeviceEnabled)
                    {
                        foreach (var setting in arduinoSettings)
                        {
                            setting.disabled = true;
                        }
                    }
                    // Each device setting is logged as one JSON line, tab-indented under the
                    // header.
                    string message = string.Join("\r\n\t", arduinoSettings.Select(i => JsonConvert.SerializeObject(i)));

                    Logging.Current.Info("Starting Arduino in Multiple USB mode, devices configured :\r\n\t" + message);

                    this.DashController = new MultipleSerialDashController(arduinoSettings);
                    this.DashController.Init();
                }

                // This branch also covers multiple mode with an empty or missing device list, so a
                // controller always exists after this point.
                if (this.DashController == null)
                {
                    Logging.Current.Info("Starting Arduino in Single USB mode");

                    // Create a single device support
                    List<SerialDash.DashSettings> arduinoSettings = new List<SerialDash.DashSettings>
                    {
                        // Enforce a max number of devices
                        new SimHub.Plugins.OutputPlugins.Dash.PDashSettings()
                        {
                            deviceName = null, // no name, will fallback on first arduino found
                            displayModules = 999, // all
                            readButtons = this.Settings.SingleArduinoSettings.readButtons,
                            RgbLeds = 999, //  all
                            Motors = 999, //  all
                            speedLevel = this.Settings.SingleArduinoSettings.speedLevel,
                            disabled = !this.Settings.DeviceEnabled,
                            Rotation = this.Settings.SingleArduinoSettings.Rotation,
                            TargetRGBMatrix = this.Settings.SingleArduinoSettings.TargetRGBMatrix,
                            LCDRefreshSpeed = this.Settings.SingleArduinoSettings.LCDRefreshSpeed,
                            CustomProtocol=this.Settings.SingleArduinoSettings.CustomProtocol,
                        },
                    };

                    // The single device's options are taken from SingleArduinoSettings at reset
                    // time, so later edits reach the device only through another ResetDash.
                    this.DashController = new MultipleSerialDashController(arduinoSettings);
                    this.DashController.Init();

                }

                // Rescan for this new accession
                ComportScanner.Instance.CancelAllScans();

                // Attach global events
                DashController.TM1638_ButtonChanged += this.DashController_TM1638_ButtonChanged;
                // Handlers are attached to the new controller to match the removals at the top.
                // The calibration points are handed over as stored in settings.
                DashController.AdditionalButtonChanged += this.Dash_AdditionalButtonChanged;
                DashController.EncoderPositionChanged += this.DashController_EncoderPositionChanged;
                DashController.EncoderButtonChanged += this.DashController_EncoderButtonChanged;
                DashController.TachCalibrationPoints = this.Settings.TachCalibrationPoints;

                // Pushes the current per-module intensity and inversion to the new controller.
                Module_LuminosityChanged(this, null);
            }
        }

        private void DashController_EncoderButtonChanged(string name, bool status)
        {
            // True triggers a press and false a release of the input named Encoder_<name>_Button.
            if (status)
            {
                this.PluginManager.TriggerInputPress($"Encoder_{name}_Button", typeof(SerialDashPlugin));
            }
            else
            {
                this.PluginManager.TriggerInputRelease($"Encoder_{name}_Button", typeof(SerialDashPlugin));
            }
        }

        private void DashController_TM1638_ButtonChanged(int screen, Buttons button, bool status)
        {
            // The name must match the inputs registered in Init. Only screens 0 to 19 were
            // registered.
            string name = ("SCREEN" + screen + "_" + button).ToUpper();

            if (status)
            {
                this.PluginManager.TriggerInputPress(name, this.GetType());
            }
            else
            {
                this.PluginManager.TriggerInputRelease(name, this.GetType());
            }
        }

        private void Dash_ScanSarted(object sender, ScanStatus e)
        {
            this.ScanStarted?.Invoke(sender, e);
        }

        public void SaveSettings()
        {
            // Each driver saves its own settings before the main settings file is written with
            // versioning.
            Settings.RGBMatrixDriver.SaveSettings();
            Settings.RGBLedsDriver.SaveSettings();
            Settings.TM1638LedsDriver.SaveSettings();
            Settings.ToJsonFileWithVersionning(this.SettingsPath, MaxScreens);
        }

        /// <summary>
        /// ForBrowsing templates for Graphical LCD
        /// </summary>
        /// <param name="path">the main directory</param>
        /// <param name="postProcess">an action to set specific value for the group</param>
        /// <param name="templates">the final referenced templates list</param>
        private void BrowseTemplate(string path, Action<GLCDTemplating.GLCDTemplate> postProcess, List<GLCDTemplating.GLCDTemplate> templates)
        {
            // The folder is created when missing, so the listing below and the watcher added by
            // LoadGlcdTemplates have a directory to work on.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // Each subdirectory becomes one template named after the folder. The postProcess
            // callback sets its running and idle flags before it is added.
            foreach (string directory in Directory.GetDirectories(path))
            {
                GLCDTemplating.GLCDTemplate glcdTemplate = new GLCDTemplating.GLCDTemplate();
                glcdTemplate.ScreenName = Path.GetFileName(directory);
                postProcess(glcdTemplate);
                templates.Add(glcdTemplate);

                // The Templates list always gets MaxScreens entries, with null for each missing
                // file, so index i stands for part(i+1).ini. For example, a folder with part1.ini
                // and part3.ini yields parser, null, parser, then seven nulls.
                for (var index = 0; index < MaxScreens; index++)
                {
                    string fileToTest = Path.Combine(directory, "part" + (index + 1) + ".ini");
                    if (File.Exists(fileToTest))
                    {
                        glcdTemplate.Templates.Add(new GLCDTemplating.GLCDTemplateParser(fileToTest, this.PluginManager));
                    }
                    else
                    {
                        glcdTemplate.Templates.Add(null);
                    }
                }
            }
        }

        private void ChangeTriggerRatio(PluginManager pluginManager, PluginManager manager, double step)
        {
            // Acts only while a game is running. A positive step calls IncrementRedLine; zero or
            // negative calls DecrementRedLine. The change event then fires.
            if (manager.Status.GameRunning)
            {
                if (step > 0)
                {
                    manager.GameManager.CarManager.IncrementRedLine();
                }
                else
                {
                    manager.GameManager.CarManager.DecrementRedLine();
                }

                properties.BlinkTriggerRatioChanged.Trigger();
            }
        }

        private double ChangeValue(double currentvalue, double min, double max, double delta)
        {
            // Wraps around instead of clamping. For example, with min 0, max 7, current 7 and
            // delta 1, the sum 8 is above max and becomes 0.
            currentvalue += delta;

            if (currentvalue < min)
            {
                currentvalue = max;
            }

            if (currentvalue > max)
            {
                currentvalue = min;
            }

            return currentvalue;
        }

        /// <summary>
        /// Actions implementation
        /// </summary>
        /// <param name="pluginManager">the associated plugin manager</param>
        private void CreateActions(PluginManager pluginManager)
        {
            // All actions of this plugin type are removed first, so repeated calls from
            // ApplySettings and the template watchers do not register duplicates.
            pluginManager.ClearActions(typeof(SerialDashPlugin));

            // The message object is replaced on every call, so the brightness actions below
            // trigger the one registered last.
            RGBBrightnessMessage = pluginManager.AddPluginMessage("RGB Brightness");

            pluginManager.AddAction<SerialDashPlugin>("IncrementDisplayIntensity", (manager, actionname) =>
            {
                // Intensity wraps within 0 to 7: 7 plus 1 becomes 0, and 0 minus 1 becomes 7.
                Settings.ModuleSettings.MainIntensity++;
                if (Settings.ModuleSettings.MainIntensity < 0)
                {
                    Settings.ModuleSettings.MainIntensity = 7;
                }

                if (Settings.ModuleSettings.MainIntensity > 7)
                {
                    Settings.ModuleSettings.MainIntensity = 0;
                }
                pluginManager.TriggerEvent("DisplayIntensityChanged", typeof(SerialDashPlugin));
            });

            pluginManager.AddAction<SerialDashPlugin>("DecrementDisplayIntensity", (manager, actionname) =>
            {
                Settings.ModuleSettings.MainIntensity--;
                if (Settings.ModuleSettings.MainIntensity < 0)
                {
                    Settings.ModuleSettings.MainIntensity = 7;
                }

                if (Settings.ModuleSettings.MainIntensity > 7)
                {
                    Settings.ModuleSettings.MainIntensity = 0;
                }
                pluginManager.TriggerEvent("DisplayIntensityChanged", typeof(SerialDashPlugin));
            });

            pluginManager.AddAction<SerialDashPlugin>("IncrementRGBIntensity", (manager, actionname) =>
            {
                // The driver returns the new brightness, which is shown through the plugin message
                // on a 0 to 100 scale before the change event fires.
                double brightness = Settings.RGBLedsDriver.IncrementBrightness();
                RGBBrightnessMessage.Trigger(brightness.ToString(), brightness, 0, 100); // plugin brightness notification
                pluginManager.TriggerEvent("RGBIntensityChanged", typeof(SerialDashPlugin));
            });

            pluginManager.AddAction<SerialDashPlugin>("DecrementRGBIntensity", (manager, actionname) =>
            {
                double brightness = Settings.RGBLedsDriver.DecrementBrightness();
                RGBBrightnessMessage.Trigger(brightness.ToString(), brightness, 0, 100); // plugin brightness notification
                pluginManager.TriggerEvent("RGBIntensityChanged", typeof(SerialDashPlugin));
            });

            pluginManager.AddAction<SerialDashPlugin>("NextLedLayout", (pm, s) => Settings.RGBLedsDriver.NextProfile());

            pluginManager.AddAction<SerialDashPlugin>("PreviousLedLayout", (pm, s) => Settings.RGBLedsDriver.PreviousProfile());

            // RPM  Offsets
            pluginManager.AddAction<SerialDashPlugin>("IncrementBlinkTriggerRatio", (manager, actionname) =>
            {
                // Repeatable, so a held input keeps stepping the redline.
                ChangeTriggerRatio(pluginManager, manager, 2);
            }, repeatable: true);

            pluginManager.AddAction<SerialDashPlugin>("DecrementBlinkTriggerRatio", (manager, actionname) =>
            {
                ChangeTriggerRatio(pluginManager, manager, -2);
            }, repeatable: true);

            pluginManager.AddAction<SerialDashPlugin>("IncrementBlinkTriggerRatio_1", (manager, actionname) =>
            {
                ChangeTriggerRatio(pluginManager, manager, 1);
            }, repeatable: true);

            pluginManager.AddAction<SerialDashPlugin>("DecrementBlinkTriggerRatio_1", (manager, actionname) =>
            {
                ChangeTriggerRatio(pluginManager, manager, -1);
            }, repeatable: true);

            pluginManager.AddAction<SerialDashPlugin>("IncrementBlinkTriggerRatio_0.5", (manager, actionname) =>
            {
                ChangeTriggerRatio(pluginManager, manager, 0.5);
            }, repeatable: true);

            pluginManager.AddAction<SerialDashPlugin>("DecrementBlinkTriggerRatio_0.5", (manager, actionname) =>
            {
                ChangeTriggerRatio(pluginManager, manager, -0.5);
            }, repeatable: true);

            pluginManager.AddAction<SerialDashPlugin>("IncrementBlinkTriggerRatio_0.2", (manager, actionname) =>
            {
                ChangeTriggerRatio(pluginManager, manager, 0.1);
            }, repeatable: true);

            pluginManager.AddAction<SerialDashPlugin>("DecrementBlinkTriggerRatio_0.2", (manager, actionname) =>
            {
                ChangeTriggerRatio(pluginManager, manager, -0.1);
            }, repeatable: true);

            // Seven-segment actions cover only screens allowed for the game current at this call.
            // The graphic managers use GLCD_ and OLED_ prefixes so their action names stay apart.
            SevSegManager.CreateActions(pluginManager, Settings.Screens.Where(j => j.IsAllowed(pluginManager.GameName)).ToList(), "");

            // Graphical LCD templates
            GLCDManager.CreateActions(pluginManager, GLCDTemplates, "GLCD_");
            OLEDManager.CreateActions(pluginManager, OLEDTemplates, "OLED_");
        }

        private void Dash_AdditionalButtonChanged(string name, bool status)
        {
            // Same press and release scheme as the encoder buttons, with the input name
            // AdditionalButtons_<name>.
            if (status)
            {
                this.PluginManager.TriggerInputPress($"AdditionalButtons_{name}", typeof(SerialDashPlugin));
            }
            else
            {
                this.PluginManager.TriggerInputRelease($"AdditionalButtons_{name}", typeof(SerialDashPlugin));
            }
        }

        private void DashController_EncoderPositionChanged(string encoderId, SerialDash.SerialDashController.EncoderDirection direction)
        {
            // Each encoder step becomes one short press of Encoder_<id>_<direction>, using the
            // enum name of the direction.
            this.PluginManager.TriggerInput($"Encoder_{encoderId}_{direction.ToString()}", typeof(SerialDashPlugin), PressType.ShortPress);
        }

        private void DisplayMatrix(ref GameData data, BlinkCache bc, double currentRpm)
        {
            // Runs only when a connected device reports a gear matrix.
            if (DashController.ConnectedDevices.Any(i => i != null && i.HasGearMatrix > 0))
            {
                // Without game data the gear shows as a blank when MatrixClearOutOfGame is set,
                // and as N otherwise.
                var gear = data?.NewData?.Gear ?? (Settings.MatrixClearOutOfGame ? " " : "N");
                // The setting is shifted by 3 modulo 4 before being sent, so 0 becomes 3, 1
                // becomes 0, 2 becomes 1 and 3 becomes 2.
                DashController.MatrixRotations = (Settings.MatrixRotations + 3) % 4;

                DashController.MatrixIntensity = Settings.MatrixIntensity;

                DashController.MatrixClear();

                // With redline blinking enabled, the matrix stays cleared during the off phase of
                // the blink. With blinking disabled, it is always drawn.
                if (!bc.GetState(RpmBlink) || !Settings.MatrixRedlineBlink)
                {
                    // The built-in font prints at (2,2) and adds the RPM shape scaled to 0 to 1
                    // (75 percent gives 0.75). A custom font prints at (0,0) with no RPM shape.
                    if (customFont == null)
                    {
                        DashController.MatrixPrint(2, 2, gear.ToString());
                        DashController.DrawShape(DashFonts.MATRIX_SHAPE_RPM, (float)currentRpm / 100, 0, 0);
                    }
                    else
                    {
                        DashController.MatrixPrint(0, 0, gear.ToString(), customFont);
                    }
                }
            }
        }

        // Convert a media color to GDI color

        public Color ToWpfColor(System.Windows.Media.Color mediaColor)
        {
            // Copies the alpha, red, green and blue channels into a System.Drawing color.
            return Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
        }

        private void FswTemplates_Created(object sender, FileSystemEventArgs e)
        {
            // Handles every watcher event. It reloads both template sets and re-registers actions,
            // so the managers' actions follow the files on disk.
            this.GLCDTemplates = this.LoadGlcdTemplates();
            this.OLEDTemplates = this.LoadGlcdTemplates("OLEDTemplate");
            this.CreateActions(this.PluginManager);
        }

        /// <summary>
        /// Custom message is formed by this call to allow specific behaviors
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private byte[] GetCustomMessage(ref GameData data)
        {
            // Always two bytes: G followed by a gear character.
            byte[] customMessage = null;

            if (data.GameRunning)
            {
                // Only the first character of the gear string is sent, with a blank when the gear
                // is null. The char-to-byte cast keeps only the low 8 bits.
                char gear = (data.NewData.Gear ?? " ")[0];


                customMessage = new byte[2];
                customMessage[0] = (byte)'G';
                // When gear blinking is enabled, the gear is blanked during the blink phase. Out
                // of game it is always blank.
                if (RpmBlink.Blink && Settings.GearIndicatorBlinkingEnabled)
                {
                    customMessage[1] = (byte)' ';
                }
                else
                {
                    customMessage[1] = (byte)gear;
                }
            }
            else
            {
                // Power off message
                customMessage = new byte[2];
                customMessage[0] = (byte)'G';
                customMessage[1] = (byte)' ';

            }

            return customMessage;
        }

        /// <summary>
        /// Load all templates from LCDTemplate directory and subdirectories
        /// </summary>
        /// <param name="directory">The main directory</param>
        /// <example>Ingame, Idle, Others and </example>
        /// <returns><see cref="List{GLCDTemplate}" /> A List of templates</returns>
        private List<GLCDTemplating.GLCDTemplate> LoadGlcdTemplates(string directory = "GLCDTemplate")
        {
            // Groups are browsed in the order Ingame, Idle, Others, and the flags set per group
            // decide whether a template runs in game, when idle, or only through actions.
            List<GLCDTemplating.GLCDTemplate> templates = new List<GLCDTemplating.GLCDTemplate>();
            // InGame display templates
            this.BrowseTemplate(directory + "\\Ingame", a =>
            {
                a.GameRunningScreen = true;
                a.GameNotRunningScreen = false;
            }, templates);
            // Idle display templates
            this.BrowseTemplate(directory + "\\Idle", a =>
            {
                a.GameRunningScreen = false;
                a.GameNotRunningScreen = true;
            }, templates);
            // Others : Specific to certain license type (templates are register by actions)
            this.BrowseTemplate(directory + "\\Others", a =>
            {
                a.GameRunningScreen = false;
                a.GameNotRunningScreen = false;
            }, templates);

            // The root exists by now because BrowseTemplate created the subfolders, and a
            // FileSystemWatcher needs an existing path.
            if (!this.fswTemplates.ContainsKey(directory))
            {
                // Watches the template root for file and folder names and for last-write changes,
                // sending every event to the same reload handler.
                var fcw = new FileSystemWatcher(new DirectoryInfo(directory).FullName);
                fcw.NotifyFilter = NotifyFilters.FileName
                                    | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;

                fcw.Filter = "*";
                fcw.Created += FswTemplates_Created;
                fcw.Changed += FswTemplates_Created;
                fcw.Renamed += FswTemplates_Created;
                fcw.Deleted += FswTemplates_Created;
                fcw.EnableRaisingEvents = true;
                this.fswTemplates[directory] = fcw;
            }


            return templates;
        }

        private void LoadSettings()
        {
            // Loads the versioned settings file. On a first run, with no file, defaults are
            // created below.
            Settings = SettingsPath.FromJsonFileWithVersionning<SerialDashPluginSettings>(5);

            // If this is the first time
            if (Settings == null)
            {
                Settings = new SerialDashPluginSettings();
            }
            // Device list fallback order: the main settings, then MultipleUsb.json, then an empty
            // collection.
            Settings.MultipleArduinoSettings = Settings.MultipleArduinoSettings ?? MultipleUsbSettingsPath.FromJsonFile<ObservableCollection<PDashSettings>>() ?? new System.Collections.ObjectModel.ObservableCollection<PDashSettings>();

            // When missing, single-device settings are built from the top-level fields used for a
            // single board.
            Settings.SingleArduinoSettings = Settings.SingleArduinoSettings ?? new PDashSettings
            {
                Rotation = Settings.RGBMatrixRotation,
                readButtons = Settings.DashReadButtons,
                speedLevel = Settings.DashSerialSpeed,
                LCDRefreshSpeed = Settings.LCDRefreshSpeed,
            };


            // The calibration table must hold exactly 13 points. Any other count is replaced by 0,
            // 1000, … 12000 RPM, each with zero delta.
            if (Settings.TachCalibrationPoints == null || Settings.TachCalibrationPoints.Count != 13)
            {
                Settings.TachCalibrationPoints = new List<TachCalibrationPoint>();
                for (int i = 0; i <= 12; i++)
                {
                    Settings.TachCalibrationPoints.Add(new TachCalibrationPoint { RPM = i * 1000, Delta = 0 });
                }
            }


            // Be gentle with the REverseScreens list (increase if more LCD are there)
            for (int i = 0; i < 20; i++)
            {
                // Lists longer than 20 are kept. Only shorter ones are padded with false.
                if (Settings.ReversedScreens.Count <= i)
                {
                    Settings.ReversedScreens.Add(false);
                }
            }

            if (Settings.ModuleLogicalMap == null)
            {
                // The default map lists 0 to 9 and then MaxScreens.
                Settings.ModuleLogicalMap = new ObservableCollection<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, MaxScreens };
            }

            // Be gentle with the module settings
            if (Settings.ModuleSettings == null)
            {
                Settings.ModuleSettings = new ModulesSettings();
            }

            if (Settings.ModuleSettings.Settings == null)
            {
                Settings.ModuleSettings.Settings = new ObservableCollection<ModuleSettings>();
            }

            for (int i = 0; i < 20; i++)
            {
                if (Settings.ModuleSettings.Settings.Count <= i)
                {
                    // Missing module entries are numbered one-based from their position and start
                    // at luminosity 7.
                    Settings.ModuleSettings.Settings.Add(new ModuleSettings { Number = i + 1, Luminosity = 7 });
                }
            }


            // Plug-in settings Change Events
            foreach (var setting in Settings.ModuleSettings.Settings)
            {
                // Any module or main intensity change pushes every module's intensity and
                // inversion to the controller.
                setting.LuminosityChanged += this.Module_LuminosityChanged;
            }

            Settings.ModuleSettings.MainIntensityChanged += this.Module_LuminosityChanged;

            // Hardware changes rebuild the controller on a pool thread. The lock inside ResetDash
            // keeps that from overlapping a DataUpdate frame.
            Settings.HardwareChangedSettings += (a, b) =>
            {
                Logging.Current.Info("Hardware settings changed, restarting arduino controller(s)");
                // To avoid delay in the UI thread, no await
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                Task.Run(() =>
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                {
                    // Not awaited, so the settings change that triggered it returns before the
                    // controller is rebuilt.
                    ResetDash();
                });
            };

            // Attention wait for the COM port initialization so as not to disturb init after. We simulate an app start here.
            // This is due to the port opening registered as asynchronous.
            ResetDash();

            // Map modules dedicated reset...
            this.ApplySettings(false);
        }

        private void Module_LuminosityChanged(object sender, EventArgs e)
        {
            // Module numbers are one-based, while the controller indexes from 0.
            foreach (var ms in this.Settings.ModuleSettings.Settings)
            {
                // The effective intensity is Luminosity + MainIntensity − 7, bounded to 0 to 7.
                // For example, 7 and 7 give 7, 5 and 4 give 2, and 2 and 3 give −2, which becomes
                // 0.
                this.DashController?.SetIntensity(ms.Number - 1, Math.Min(7, Math.Max(0, ms.Luminosity + Settings.ModuleSettings.MainIntensity - 7)));
                this.DashController?.SetInvertedScreen(ms.Number - 1, ms.Reverse);
            }
        }

        #endregion

    }
}
