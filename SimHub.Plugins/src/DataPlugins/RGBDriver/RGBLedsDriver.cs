using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.UI;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBDriver
{
    /// <summary>
    /// Drives an RGB LED strip from a set of profiles: on each data update the current profile's
    /// effects give the LED colours, which the device output reads with GetResult.
    /// </summary>
    public partial class RGBLedsDriver : IDisposable, INotifyPropertyChanged
    {
        private readonly LedsGameData gameLedsData = new LedsGameData();
        // Held as object: the window type is only loaded when the editor is opened.
        private object editorWindow;
        private bool disposed;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler LedsUpdated;

        public RGBLedsDriver(string settingsFileName)
        {
            SettingsFileName = settingsFileName;
            try
            {
                Settings = settingsFileName.FromJsonFileWithVersionning<LedsSettings>(5);
            }
            catch (Exception ex)
            {
                // A damaged file falls back to default settings.
                Logging.Current.Error(ex.ToString());
            }

            Settings = Settings ?? new LedsSettings();
            if (Settings.Profiles.Count == 0)
            {
                Settings.AddProfile(new Profile { Name = "Default Profile" }, false);
            }

            Settings.ContainerFactories = LoadFactories();
            PluginManager.SDataUpdated += UpdateDataCore;
        }

        private static readonly Resolver resolver = PluginFinder.GetResolver(typeof(RGBLedsDriver).FullName, typeof(LedsContainerBase));

        /// <summary>The LED effects (concrete types with their metadata) that the profiles can create.</summary>
        private static List<RGBContainerFactory> LoadFactories() => resolver.GetPlugins()
            .Where(t => t.IsSubclassOf(typeof(LedsContainerBase)) && !t.IsAbstract)
            .Select(t => new { t, att = t.GetCustomAttributes(typeof(LedsContainers.Attributes.ContainerMetadataAttribute), false).Cast<LedsContainers.Attributes.ContainerMetadataAttribute>().FirstOrDefault() })
            .Where(i => i.att != null)
            .Select(i => new RGBContainerFactory
            {
                ContainerType = i.t,
                Description = i.att.Description,
                Group = i.att.GroupPath,
                FactoryOrder = i.att.FactoryOrder,
                Name = i.att.Name,
                IsRestrictedColorSetCompatible = true,
                Hidden = i.att.Hidden
            })
            .OrderBy(i => i.Name).ToList();

        public LedsSettings Settings { get; }

        public string SettingsFileName { get; }

        private void UpdateDataCore(ref GameReaderCommon.GameData data, PluginManager manager)
        {
            if (enabledCallback?.Invoke() == false) return;
            UpdateData(ref data, manager);
        }

        /// <summary>Computes the current profile's LED colours from the game data.</summary>
        public void UpdateData(ref GameReaderCommon.GameData data, PluginManager manager)
        {
            gameLedsData.Update(data, manager);
            // While the test data editor is open, the effects show its data instead of the game's.
            LedsGameData usedData = Settings.TestModeEnabled ? Settings.TestData : gameLedsData;
            var profile = Settings.CurrentProfile;
            var result = profile?.GetGroupResult(usedData, true, new List<Profile>());
            if (result != null)
            {
                result.UsedData = usedData;
            }

            Settings.LastResult = result;
            LedsUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The last LED colours at the profile's brightness, blended over blendColor (black when
        /// transparent LEDs must read as off).
        /// </summary>
        public Color[] GetResult(Color? blendColor)
        {
            var brightness = (Settings.CurrentProfile?.GlobalBrightness ?? 100) / 100d;
            return Settings.LastResult?.ToArray(brightness, Settings.HSLPreference, blendColor ?? Color.Black) ?? new Color[0];
        }

        /// <summary>
        /// Brightness steps of one percent, kept between 4 and 100 so the LEDs never go fully off.
        /// </summary>
        public double IncrementBrightness() => StepBrightness(1);

        public double DecrementBrightness() => StepBrightness(-1);

        private double StepBrightness(int step)
        {
            var preset = Settings.CurrentProfile.EffectiveGlobalBrightnessPreset;
            preset.BrightnessPercent = MathExtensions.Clamp(preset.BrightnessPercent + step, 4, 100);
            return preset.BrightnessPercent;
        }

        public void NextProfile() => Settings.NextProfile();

        public void PreviousProfile() => Settings.PreviousProfile();

        public void SaveSettings()
        {
            if (SettingsFileName != null)
            {
                Settings.ToJsonFileWithVersionning(SettingsFileName, 10);
            }
        }

        public void ShowEditorWindow(Control owner, string title)
        {
            // One editor at a time, so two windows never edit the same profiles.
            (editorWindow as Window)?.Close();
            var window = new SHMetroWindow
            {
                Owner = Window.GetWindow(owner),
                WindowStyle = WindowStyle.ToolWindow,
                Width = 1000,
                Height = 800,
                Title = title + " - Led editor",
                Content = new UI.LedsEditor { DataContext = Settings }
            };
            editorWindow = window;
            window.Closed += (s, e) => editorWindow = null;
            window.Show();
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            PluginManager.SDataUpdated -= UpdateDataCore;
            SaveSettings();
        }
    }
}
