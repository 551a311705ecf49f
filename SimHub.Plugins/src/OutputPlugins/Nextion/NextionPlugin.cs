/*
 * Hosts the Nextion display support inside the plugin manager. Init loads the saved settings, pads
 * them to five display slots and gives each slot its own RGB LED driver, then InitCores starts one
 * NextionPluginCore for each display that is enabled and has a usable COM port. Each data update
 * is passed on to every running core. ApplySettings saves, stops and rebuilds the cores, and End
 * saves, stops the cores and disposes the LED drivers. The cores list is the state these calls
 * share, and the static Instance points at the live plugin from Init until End.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using NextionCommon.HMI;
using SimHub.Plugins.DataPlugins.RGBDriver;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.Styles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GameReaderCommon;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    [PluginName("Nextion display")]
    [PluginAuthor("SimHub")]
    [PluginDescription("Provide support for Nextion screens")]
    [CertifiedPlugin]
    public class NextionPlugin : NCalcEngineBase, IOutputPlugin, IPlugin, IWPFSettings, IMainMenu, IWPFSettingsV2, ISettingPlugin, ILimitedUIWidth
    {
        #region Variables
        /// <summary>
        /// Set in Init and cleared in End, so it is null whenever the plugin is not running.
        /// </summary>
        internal static NextionPlugin Instance = null;
        #endregion

        #region Properties
        public string LeftMenuTitle => null;
        public NextionPluginSettings Settings { get; private set; }
        public int Priority => 50;
        public string IconName => null;
        public ImageSource PictureIcon => SimHub.Plugins.Resources.PluginIcons.nextion.ToIcon();
        public PluginManager PluginManager { get; set; }
        #endregion

        #region Methods
        [System.Runtime.InteropServices.DllImport("shlwapi.dll", EntryPoint = "PathRelativePathTo")]
        protected static extern bool PathRelativePathTo(System.Text.StringBuilder lpszDst, string from, uint attrFrom, string to, uint attrTo);
        /// <summary>
        /// Lazily yields every *.hmiStruct under NextionTemplate, searched recursively from the
        /// current directory, as a path relative to that folder without extension; for example
        /// NextionTemplate\Foo\Bar.hmiStruct becomes "Foo\Bar" once Substring(2) drops the
        /// two-character prefix such as ".\" from the relative path.
        /// </summary>
        public static IEnumerable<string> FindTemplates()
        {
            var RootDir = new FileInfo($@"NextionTemplate\").FullName;
            foreach (var File in System.IO.Directory.EnumerateFiles(@"NextionTemplate\", "*.hmiStruct", System.IO.SearchOption.AllDirectories))
            {
                var FullPath = new FileInfo(File).FullName;
                yield return Path.ChangeExtension(GetRelativePath(RootDir, FullPath).Substring(2), null);
            }
        }

        /// <summary>
        /// The bool result of PathRelativePathTo is not checked; whatever text the 1024-character
        /// buffer holds is returned.
        /// </summary>
        public static string GetRelativePath(string from, string to)
        {
            var ShortPath = new System.Text.StringBuilder(1024);
            PathRelativePathTo(ShortPath, from, 0, to, 0);
            return ShortPath.ToString();
        }

        /// <summary>
        /// Saves first so the new settings are on disk, then stops every core and builds fresh ones
        /// from the current Settings.
        /// </summary>
        public void ApplySettings()
        {
            SaveSettings();
            CloseNextion();
            InitCores();
        }

        public void CloseNextion()
        {
            // The list is cleared under the lock, so the same cores are not ended twice.
            lock (cores)
            {
                foreach (var core in cores)
                    core.End();
                cores.Clear();
            }
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            try
            {
                foreach (var core in cores)
                    core.DataUpdate();
            }
            catch { }
        }

        /// <summary>
        /// Each core is ended in its own try so that one failure does not skip the rest; the LED
        /// drivers are disposed only after all cores have stopped.
        /// </summary>
        public void End(PluginManager pluginManager)
        {
            SaveSettings();
            foreach (var core in cores)
            {
                try
                {
                    core.End();
                }
                catch {}
            }
            foreach (var display in Settings.Displays)
                display.RGBDriver.Dispose();
            Instance = null;
        }

        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            
            var SettingsCtrl = new NextionSettingsControlWPF(Settings.Displays);
            return SettingsCtrl;
        }

        public void Init(PluginManager pluginManager)
        {
            Instance = this;
            // A missing or unreadable file gives fresh defaults, and a null display list is
            // replaced, so the code below can rely on at least five display entries.
            Settings = pluginManager.GetCommonStoragePath("NextionPluginSettings.json").FromJsonFileWithVersionning<NextionPluginSettings>(5) ?? new NextionPluginSettings();
            if (Settings.Displays == null)
                Settings.Displays = new List<NextionDisplaySettings>();
            while (Settings.Displays.Count < 5)
                Settings.Displays.Add(new NextionDisplaySettings());
            foreach (var display in Settings.Displays)
            {
                // Index is 1-based and matches both the RGB settings file name and the index
                // passed to each core.
                display.Index = Settings.Displays.IndexOf(display) + 1;
                display.RGBDriver = new RGBLedsDriver("PluginsData\\Common\\NextionRGBLedsSettings_" + display.Index + ".json");
                // The callback reads the display flags on each call, so enabling or disabling a
                // display or changing its LED count takes effect without a new driver.
                display.RGBDriver.SetEnabledCallback(() => { return display.IsEnabled && display.RGBLeds > 0; });
            }
            // A core that fails to start must not make plugin initialisation fail.
            try {
                InitCores();
            }
            catch { }
        }

        private void InitCores()
        {
            foreach (var core in cores)
                core.CloseNextion();
            cores.Clear();
            foreach (var displaySettings in Settings.Displays)
            {
                // A blank port, the literal "DISABLED" or a disabled display gets no core, so it
                // sends nothing over serial.
                if (!string.IsNullOrWhiteSpace(displaySettings.ComPort) && displaySettings.ComPort != "DISABLED" && displaySettings.IsEnabled)
                {
                    var core = new NextionPluginCore() { PluginManager = PluginManager };
                    core.Init(PluginManager, displaySettings, Settings.Displays.IndexOf(displaySettings) + 1);
                    cores.Add(core);
                }
            }
        }

        public void SaveSettings()
        {
            // Writes the main JSON file, then each display's RGB driver saves its own file.
            Settings.ToJsonFileWithVersionning(PluginManager.GetCommonStoragePath("NextionPluginSettings.json"), 10);
            foreach (var display in Settings.Displays)
                display.RGBDriver.SaveSettings();
        }
        #endregion

        /// <summary>
        /// Running cores, one per active display; rebuilt by InitCores and emptied by CloseNextion.
        /// </summary>
        List<NextionPluginCore> cores = new List<NextionPluginCore>();

        internal bool IsConfigured(string comport)
        {
            // True only if an enabled display uses this port, compared without regard to case; a
            // null Settings, Displays or ComPort gives false or no match instead of throwing.
            return Settings?.Displays?.Any(i=> (i.ComPort ?? "").Equals(comport, StringComparison.InvariantCultureIgnoreCase) && i.IsEnabled)==true;
        }

        internal void RefreshItems()
        {
            // Refreshes every display, enabled or not.
            foreach (var display in Settings.Displays)
                display.Refresh();
        }
    }
}
