// Written for the system info providers: the core plugin that hosts them (PluginWrapper's Provider,
// named by GraphicalDash's system and media behaviours), their contract and the settings; no file declared them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.SystemInfo;
using SimHub.Plugins.DataPlugins.SystemInfo.Media;
using SimHub.Plugins.DataPlugins.SystemInfo.UI;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.WPF;

namespace SimHub.Plugins.DataPlugins
{
    /// <summary>
    /// A source of system readings (SimHub itself, Afterburner, AIDA64, HWiNFO) that the provider starts
    /// when it is enabled; its readings are listed in AvailableProperties.
    /// </summary>
    public interface ISystemInfosPlugin : IPlugin
    {
        string Name { get; }

        bool IsConnected { get; }

        HybridSortedObservableCollection<SystemInfoEntry> AvailableProperties { get; }
    }

    /// <summary>
    /// Which sources are enabled (by their provider name), which readings the dashboards show as the
    /// main CPU/GPU/memory/fan/frame-rate values (by property name) and the media now playing.
    /// </summary>
    public class SystemInfosProviderSettings
    {
        public Dictionary<string, bool> EnabledPlugins { get; set; } = new Dictionary<string, bool> { { "SimHub", true } };

        public string MainCPULoadProperty { get; set; } = "SystemInfoPlugin.CPULoadPercent";
        public string MemoryLoadProperty { get; set; } = "SystemInfoPlugin.MemoryLoadPercent";
        public string MainGPULoadProperty { get; set; }
        public string MainGPUTempProperty { get; set; }
        public string MainCPUFanSpeedProperty { get; set; }
        public string CurrentFrameRateProperty { get; set; }

        [JsonIgnore] public SystemInfoEntry MainCPULoad => Reading(MainCPULoadProperty);
        [JsonIgnore] public SystemInfoEntry MemoryLoad => Reading(MemoryLoadProperty);
        [JsonIgnore] public SystemInfoEntry MainGPULoad => Reading(MainGPULoadProperty);
        [JsonIgnore] public SystemInfoEntry MainGPUTemp => Reading(MainGPUTempProperty);
        [JsonIgnore] public SystemInfoEntry MainCPUFanSpeed => Reading(MainCPUFanSpeedProperty);
        [JsonIgnore] public SystemInfoEntry CurrentFrameRate => Reading(CurrentFrameRateProperty);

        [JsonIgnore] public MediaInfo CurrentMedia { get; set; }

        [JsonIgnore] public ImageSource CurrentMediaCover => CurrentMedia?.Cover == null ? null : Images.ByteToImage(CurrentMedia.Cover);

        private static SystemInfoEntry Reading(string propertyName)
        {
            return propertyName == null ? null : new SystemInfoEntry { Name = propertyName, ValueProvider = () => PluginManager.Instance?.GetPropertyValue(propertyName) };
        }
    }

    /// <summary>
    /// Starts each enabled system info source (every ISystemInfosPlugin with a provider name in the
    /// SystemInfo namespace, wrapped in a PluginWrapper), passes it the game updates and ends it at exit; the settings
    /// are kept in common storage.
    /// </summary>
    [PluginDescription("Reads the system's sensors")]
    [PluginAuthor("SimHub")]
    [PluginName("System infos")]
    public class SystemInfosProvider : IDataPlugin, ICorePlugin, IWPFSettings
    {
        public PluginManager PluginManager { get; set; }

        public SystemInfosProviderSettings Settings { get; private set; }

        public ObservableCollection<PluginWrapper> Plugins { get; } = new ObservableCollection<PluginWrapper>();

        public void Init(PluginManager pluginManager)
        {
            PluginManager = pluginManager;
            Settings = pluginManager.GetCommonStoragePath("SystemInfosProviderSettings.json").FromJsonFileOrDefault<SystemInfosProviderSettings>() ?? new SystemInfosProviderSettings();
            Type[] types;
            try
            {
                types = GetType().Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (var type in types.Where(t => t.Namespace == typeof(SystemInfoPlugin).Namespace && t.IsDefined(typeof(SystemInfosProviderNameAttribute), false) && typeof(ISystemInfosPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var wrapper = new PluginWrapper { PluginType = type, Provider = this, Settings = Settings };
                Plugins.Add(wrapper);
                try
                {
                    wrapper.UpdateEnabledStatus();
                }
                catch (Exception e)
                {
                    Logging.Current.Error("System info provider " + wrapper.Name + " could not be started", e);
                }
            }
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            foreach (var plugin in Plugins.Select(i => i.Instance).OfType<IDataPlugin>().ToList())
            {
                plugin.DataUpdate(pluginManager, ref data);
            }
        }

        public void End(PluginManager pluginManager)
        {
            foreach (var plugin in Plugins.Select(i => i.Instance).Where(i => i != null).ToList())
            {
                plugin.End(pluginManager);
            }
            Settings.ToJsonFile(pluginManager.GetCommonStoragePath("SystemInfosProviderSettings.json"));
        }

        public Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            return new SystemInfosProviderSettingsEditor { DataContext = this };
        }
    }
}
