/*
 * Drives an RGB LED matrix from game data. It loads MatrixSettings from a versioned JSON file, a
 * JSON token or a given object, fills in defaults, and builds the container factories for its
 * DeviceKind. Settings must exist before LoadFactories runs, because the factories are stored on
 * Settings. On each PluginManager.SDataUpdated tick, UpdateData asks the current profile for a
 * result, merges it onto DefaultMatrixResult when one is set, raises ResultReady, stores the
 * result in Settings.LastMatrixResult and then raises LedsUpdated. Device code pulls colors
 * through GetResult, and Dispose unsubscribes and saves.
 */
using System;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Utilities;
using SimHub.Plugins.UI;
using TaltaZa;
using TaltaZa.Extensions;
using GameReaderCommon;
using System.Windows;
using System.Reflection;


namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver
{
    public class RGBMatrixDriver : IDisposable, INotifyPropertyChanged
    {
        #region Variables
        /// <summary>
        /// Static, so it is shared by every driver instance; it lists plugin types based on
        /// MatrixContainerBase, and LoadFactories filters these into the factory list.
        /// </summary>
        static Resolver resolver = PluginFinder.GetResolver(typeof(RGBMatrixDriver).FullName, typeof(MatrixContainerBase));

        private SimHub.Plugins.DataPlugins.RGBDriverCommon.LedsGameData GameLedsData = new LedsGameData();
        #endregion

        #region Properties    
        /// <summary>
        /// Raised with null args after Settings.LastMatrixResult holds the new result, so a handler
        /// calling GetResult reads the current frame.
        /// </summary>
        public event EventHandler LedsUpdated;

        /// <summary>
        /// Raised before the new result is stored, so a handler calling GetResult here still gets
        /// the previous frame.
        /// </summary>
        public event EventHandler<MultiMatrixResult> ResultReady;

        public event PropertyChangedEventHandler PropertyChanged;

        Control settingControl;
        bool isBrightnessDisabled;
        public bool IsBrightnessDisabled
        {
            get => isBrightnessDisabled;
            private set
            {
                if (isBrightnessDisabled == value) return;
                isBrightnessDisabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBrightnessDisabled)));
            }
        }


        /// <summary>
        /// Returns this instance so the call can be chained after construction.
        /// </summary>
        public RGBMatrixDriver DisableBrightness()
        {
            IsBrightnessDisabled = true;
            return this;
        }

        /// <summary>
        /// Read by LoadFactories and copied into Settings by InitSettings; the setter updates
        /// neither, so a later change affects neither of them.
        /// </summary>
        DeviceKind deviceKind = DeviceKind.Matrix8x8;
        public DeviceKind DeviceKind
        {
            get => deviceKind;
            set
            {
                if (deviceKind == value) return;
                deviceKind = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DeviceKind)));
            }
        }

        bool allowMultileResults = true;
        public bool AllowMultileResults
        {
            get => allowMultileResults;
            set
            {
                if (allowMultileResults == value) return;
                allowMultileResults = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AllowMultileResults)));
            }
        }


        /// <summary>
        /// DeviceKind and AllowMultileResults are assigned first because InitSettings and
        /// LoadFactories read them. A settings read error is logged rather than thrown.
        /// </summary>
        public RGBMatrixDriver(string settingsFileName, DeviceKind deviceKind = DeviceKind.Matrix8x8, bool allowMultileResults = true)
        {
            SettingsFileName = settingsFileName;
            DeviceKind = deviceKind;
            AllowMultileResults = allowMultileResults;
            LoadSettings();
            InitSettings();
            LoadFactories();

            PluginManager.SDataUpdated += UpdateDataCoreAsync;
        }

        /// <summary>
        /// Passes a local copy by ref, so the caller's own variable can't be reassigned through it.
        /// </summary>
        public void UpdateDataCoreAsync(ref GameReaderCommon.GameData data, PluginManager manager)
        {
            var localRef = data;
            UpdateData(ref localRef, manager);
        }

        /// <summary>
        /// SettingsFileName stays null on this path, so SaveSettings writes nothing.
        /// </summary>
        public RGBMatrixDriver(JToken settingstoken, DeviceKind deviceKind = DeviceKind.Matrix8x8, bool allowMultileResults = true)
        {
            DeviceKind = deviceKind;
            AllowMultileResults = allowMultileResults;
            LoadSettings(settingstoken);
            InitSettings();
            LoadFactories();

            PluginManager.SDataUpdated += UpdateDataCoreAsync;
        }

        /// <summary>
        /// A null token, or one that deserializes to null, yields default settings. A
        /// deserialization exception is logged and rethrown, so the constructor fails.
        /// </summary>
        private void LoadSettings(JToken settingstoken)
        {
            try
            {
                Settings = settingstoken?.ToObject<MatrixSettings>();

                if (Settings == null)
                {
                    Settings = new MatrixSettings();
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Neither subscribes to game data updates nor sets a file. UpdateData then runs only when
        /// called directly or while ShowEditorWindow's window is open.
        /// </summary>
        public RGBMatrixDriver(MatrixSettings Settings)
        {
            this.Settings = Settings;
            InitSettings();
            LoadFactories();
        }
        #endregion


        #region Properties


        private Action<UserControl> showHardwareControl;
        public Action<UserControl> ShowHardwareControl
        {
            get => showHardwareControl;
            set
            {
                if (object.Equals(showHardwareControl, value)) return;
                showHardwareControl = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowHardwareControl)));
            }
        }

        public bool IsRestrictedColorSet { get; }

        MatrixSettings settings;
        public MatrixSettings Settings
        {
            get => settings;
            // Raises the SettingsControl change first, then links the settings back to this
            // driver, then raises the Settings change. Listeners on Settings therefore see an
            // object that already points at its driver.
            private set
            {
                if (Equals(settings, value)) return;
                settings = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SettingsControl)));
                OnSettingsChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Settings)));
            }
        }

        public void OnSettingsChanged()
        {
            if (Settings != null)
            {
                Settings.Driver = this;
            }
        }

        /// <summary>
        /// Created on first access and cached, so it stays bound to the Settings instance that was
        /// current at that moment.
        /// </summary>
        public Control SettingsControl => settingControl ?? (settingControl = new RGBMatrixDriverSettings() { DataContext = Settings });

        string settingsFileName;
        public string SettingsFileName
        {
            get => settingsFileName;
            private set
            {
                if (string.Equals(settingsFileName, value, StringComparison.Ordinal)) return;
                settingsFileName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SettingsFileName)));
            }
        }
        #endregion


        #region Methods

        /// <summary>
        /// Converts the stored result for the target matrix to colors at the given brightness; with
        /// no stored result it returns an empty array. Only a 64-color output is rotated, as an 8x8
        /// square, one quarter turn per step. For example, rotation value 3 with the default
        /// initial rotation 2 gives (3+2)%4 = 1 turn.
        /// </summary>
        public Color[] GetResult(double brightness, int targetMatrix, Rotation rotation, int initial8x8Rotation = 2)
        {
            Color[] result = null;
            if (Settings.LastMatrixResult != null)
            {
                result = Settings.LastMatrixResult.GetMatrixResult(targetMatrix, false).ToArray(brightness, DeviceKind);
            }
            else
            {
                result = new Color[0];
            }
            if (result.Length == 64)
            {
                var rotationCount = ((int)rotation + initial8x8Rotation) % 4;

                for (int i = 0; i < rotationCount; i++)
                {
                    result = RotateMatrix(result, 8);
                }
            }
            return result;
        }
        /// <summary>
        /// The profile brightness is a percentage, so 50 becomes 0.5.
        /// </summary>
        public Color[] GetResult(int targetMatrix, Rotation rotation) => GetResult(Settings.CurrentProfile.EffectiveGlobalBrightness / 100d, targetMatrix, rotation);

        /// <summary>
        /// Turns a row-major square a quarter turn clockwise. Result cell (i, j) takes source cell
        /// (width-1-j, i), so for width 8 the new index 0 comes from old index 56, the bottom-left.
        /// It reads only from the untouched input.
        /// </summary>
        private static T[] RotateMatrix<T>(T[] matrix, int squarewidth)
        {
            var result = matrix.ToList();
            for (int i = 0; i < squarewidth; i++)
            {
                for (int j = 0; j < squarewidth; j++)
                {
                    result[i * squarewidth + j] = matrix[(squarewidth - j - 1) * squarewidth + i];
                }
            }
            return result.ToArray();
        }


        /// <summary>
        /// Does nothing for drivers built from a token or a settings object, because no file name
        /// is set for them.
        /// </summary>
        public void SaveSettings()
        {
            if (SettingsFileName != null)
                Settings.ToJsonFileWithVersionning(SettingsFileName, 10);
        }

        Func<bool> enabledCallBack;
        public void SetEnabledCallback(Func<bool> enabledCallBack)
        {
            this.enabledCallBack = enabledCallBack;
        }

        MultiMatrixResult defaultMatrixResult;
        /// <summary>
        /// When set, UpdateData clones this result and merges each new profile result onto the
        /// clone.
        /// </summary>
        public MultiMatrixResult DefaultMatrixResult
        {
            get => defaultMatrixResult;
            set
            {
                if (object.Equals(defaultMatrixResult, value)) return;
                defaultMatrixResult = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultMatrixResult)));
            }
        }

        internal void SetHardwareSettingsFactory(Action<Control> editHardwareSettings)
        {
            Settings.EditHardwareSettings = editHardwareSettings;
        }

        public void UpdateData(ref GameReaderCommon.GameData data, PluginManager manager)
        {
            // Work is skipped only when the callback exists and returns false and neither the
            // settings control nor the editor window is visible. Open editors therefore keep
            // showing live output.
            if (enabledCallBack != null && !enabledCallBack()
                && settingControl?.IsVisible != true
                && (oldwindow as UIElement)?.IsVisible != true
                )
                return;

            var localRef = data;
            GameLedsData.Update(localRef, manager);

            //get new result
            var MultiMatrixResult = Settings.CurrentProfile.GetResult(GameLedsData);
            // Counts matrices up to the last non-null result, with a minimum of 1. Results [a,
            // null, b, null] give last index 2 and a count of 3; all-null results give -1+1 = 0,
            // which is raised to 1.
            Settings.CurrentResultMatrixCount = Math.Max(MultiMatrixResult.GetResults().ToList().FindLastIndex(i => i != null) + 1, 1);

            //merge result if default result exists
            if (DefaultMatrixResult != null)
            {
                var clone = DefaultMatrixResult.Clone();
                clone.Merge(0, MultiMatrixResult);
                MultiMatrixResult = clone;
            }

            //outpout result
            ResultReady?.Invoke(this, MultiMatrixResult);
            Settings.LastMatrixResult = MultiMatrixResult;
            LedsUpdated?.Invoke(this, null);
        }

        /// <summary>
        /// Keeps the non-abstract subclasses whose ContainerMetadataAttribute DeviceKind is Any or
        /// contains every flag of this driver's DeviceKind, and sorts them by name. Each factory is
        /// filled from the attribute and marked restricted-color-set compatible.
        /// </summary>
        private void LoadFactories()
        {
            //load leds
            Settings.ContainerFactories = resolver.GetPlugins()
                 .Where(t => t.IsSubclassOf(typeof(MatrixContainerBase)) && !t.IsAbstract)
                 .Where(t => t.GetCustomAttributes(typeof(MatrixContainers.Attributes.ContainerMetadataAttribute), false).Any())
                 .Where(i =>
                 {
                     var type = i.GetCustomAttributes(typeof(MatrixContainers.Attributes.ContainerMetadataAttribute), false).Cast<MatrixContainers.Attributes.ContainerMetadataAttribute>().First().DeviceKind;
                     return type == DeviceKind.Any || type.HasFlag(DeviceKind);
                 })
                 .Select(i =>
                 {
                     var att = i.GetCustomAttributes(typeof(MatrixContainers.Attributes.ContainerMetadataAttribute), false).Cast<MatrixContainers.Attributes.ContainerMetadataAttribute>().First();
                     return new RGBContainerFactory()
                     {
                         ContainerType = i,
                         Description = att.Description,
                         Group = att.Group,
                         FactoryOrder = att.FactoryOrder,
                         Name = att.Name,
                         IsRestrictedColorSetCompatible = true,
                         Hidden = att.Hidden
                     };
                 })
                 .OrderBy(i => i.Name).ToList();
        }

        /// <summary>
        /// Unlike the token overload, a read error is only logged; Settings then stays null and
        /// InitSettings creates defaults.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                Settings = SettingsFileName.FromJsonFileWithVersionning<MatrixSettings>(5);

                if (Settings == null)
                {
                    Settings = new MatrixSettings();
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
            }
        }


        /// <summary>
        /// Ensures non-null settings with at least one profile and copies this driver's options
        /// into them. Settings.Init runs only after those values are in place.
        /// </summary>
        private void InitSettings()
        {
            Settings ??= new MatrixSettings();
            Settings.IsRestrictedColorSet = IsRestrictedColorSet;
            if (Settings.Profiles.Count == 0)
            {
                Settings.AddProfile(new RGBMatrixProfile() { Name = "Default Profile" }, false);
            }


            Settings.DeviceKind = DeviceKind;
            Settings.AllowMultipleResults = AllowMultileResults;
            Settings.Init();
        }

        #endregion

        #region IDisposable Support

        #region Methods
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// disposedValue ensures the unsubscribe and the save happen at most once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    PluginManager.SDataUpdated -= UpdateDataCoreAsync;
                    SaveSettings();
                }

                disposedValue = true;
            }
        }


        /// <summary>
        /// Adds one percent, clamped to the range 4 to 100, so at 100 the value stays 100.
        /// </summary>
        public double IncrementBrightness()
        {
            var brightness = Settings.CurrentProfile.EffectiveGlobalBrightnessPreset.BrightnessPercent;
            brightness = MathExtensions.Clamp(brightness + 1, 4, 100);
            Settings.CurrentProfile.EffectiveGlobalBrightnessPreset.BrightnessPercent = brightness;
            return brightness;
        }

        /// <summary>
        /// Subtracting from 4 gives 3, which the clamp returns to 4; 4 is the floor.
        /// </summary>
        public double DecrementBrightness()
        {
            var brightness = Settings.CurrentProfile.EffectiveGlobalBrightnessPreset.BrightnessPercent;
            brightness = MathExtensions.Clamp(brightness - 1, 4, 100);
            Settings.CurrentProfile.EffectiveGlobalBrightnessPreset.BrightnessPercent = brightness;
            return brightness;
        }

        /// <summary>
        /// UpdateData keeps running while this window is visible; the Closed handler clears the
        /// field.
        /// </summary>
        SHMetroWindow oldwindow;
        /// <summary>
        /// Opens a non-modal editor bound to Settings, closing any previous one first. Without a
        /// settings file, the driver listens to game data only while this window is open.
        /// </summary>
        public void ShowEditorWindow(Control owner, string title)
        {
            if (oldwindow != null)
            {
                //prevent multiple edit windows at the same time : it can lead top concorrent modification on the UI
                oldwindow.Close();
            }
            var metricWindow = new SHMetroWindow
            {
                Owner = Window.GetWindow(owner),
            };
            oldwindow = metricWindow;
            oldwindow.Closed += TestWindow_Closed;

            metricWindow.WindowStyle = WindowStyle.ToolWindow;
            metricWindow.Width = 1000;
            metricWindow.Height = 800;
            metricWindow.Title = title + " - Led editor";
            metricWindow.Content = new RGBMatrixDriverSettings() { DataContext = Settings };

            if (SettingsFileName == null)
            {
                //add event to that settings can be updated
                PluginManager.SDataUpdated += UpdateDataCoreAsync;
                metricWindow.Closed += (s, e) =>
                {
                    PluginManager.SDataUpdated -= UpdateDataCoreAsync;
                };
            }
            metricWindow.Show();
        }

        private void TestWindow_Closed(object sender, EventArgs e)
        {
            oldwindow = null;
        }


        bool disposedValue;

        #endregion

        #endregion

        /// <summary>
        /// Produces the token form that the token constructor accepts.
        /// </summary>
        internal JToken GetSettingsJToken()
        {
            return JToken.FromObject(Settings);
        }
    }
}
