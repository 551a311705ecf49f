/*
 * Wraps one system-info plugin type for UI binding. The type's attribute supplies Name, the shared
 * settings hold the enabled flag under that name, and toggling IsEnabled creates or ends a live
 * plugin instance. PluginType, Provider and Settings must all be set before IsEnabled is read or
 * changed, because the name lookup, the flag lookup and plugin start-up dereference them.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.ComponentModel;
using MahApps.Metro;
using Newtonsoft.Json;
using GameReaderCommon;
using System.Runtime.CompilerServices;
using TaltaZa;
using TaltaZa.Extensions;
using Newtonsoft.Json.Linq;
using System.Diagnostics.Eventing.Reader;

namespace SimHub.Plugins.DataPlugins
{
    public class PluginWrapper : INotifyPropertyChanged
    {
        private Type pluginType;
        /// <summary>
        /// Takes the first SystemInfosProviderNameAttribute on the plugin type; First throws if
        /// there is none, so every wrapped type must carry it.
        /// </summary>
        public string Name => (pluginType.GetCustomAttributes(typeof(SystemInfosProviderNameAttribute), false).First() as SystemInfosProviderNameAttribute).name;

        public event EventHandler StatusChanched;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Type PluginType
        {
            get => pluginType;
            set
            {
                if (pluginType == value) return;
                this.pluginType = value;
                // Name and IsEnabled both derive from the type, so bindings to them refresh along
                // with PluginType.
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(PluginType));

            }
        }

        /// <summary>
        /// The flag is keyed by Name in the shared settings, with false supplied as the default
        /// value.
        /// </summary>
        public bool IsEnabled { get => Settings.EnabledPlugins.GetOrAdd(Name, () => false); set {
                if (IsEnabled == value) return;
                Settings.EnabledPlugins[Name] = value;
                // The instance is started or ended before PropertyChanged fires, so IsEnabled
                // handlers already see the matching Instance.
                UpdateEnabledStatus();
                OnPropertyChanged(nameof(IsEnabled));

            }
        }

        /// <summary>
        /// Brings Instance in line with IsEnabled and does nothing when they already agree.
        /// </summary>
        public void UpdateEnabledStatus()
        {
            if (IsEnabled)
            {
                if (Instance == null)
                {
                    // The type needs a public parameterless constructor and must implement
                    // ISystemInfosPlugin, or the cast yields null and the next line throws.
                    var plugin = Activator.CreateInstance(PluginType) as ISystemInfosPlugin;
                    // PluginManager is assigned before Init, and the handler is attached before
                    // Instance is published, so listeners only ever see a wired plugin.
                    plugin.PluginManager = Provider.PluginManager;
                    plugin.Init(Provider.PluginManager);
                    plugin.AvailableProperties.CollectionChanged += AvailableProperties_CollectionChanged;
                    Instance = plugin;
                    StatusChanched?.Invoke(this, null);

                }
            }
            else
            {
                if (Instance != null)
                {
                    Instance.End(Provider.PluginManager);
                    Instance = null;
                    StatusChanched?.Invoke(this, null);
                }
            }
        }

        private void AvailableProperties_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            StatusChanched?.Invoke(this, null);
        }

        private ISystemInfosPlugin instance;

        public ISystemInfosPlugin Instance
        {
            get => instance; set
            {
                if (Object.Equals(this.instance, value)) return;
                this.instance = value;
                OnPropertyChanged(nameof(Instance));

            }
        }

        private SystemInfosProvider provider;

        public SystemInfosProvider Provider
        {
            get => provider; set
            {
                if (Object.Equals(this.provider, value)) return;
                this.provider = value;
                OnPropertyChanged(nameof(Provider));

            }
        }

        private SystemInfosProviderSettings settings;

        public SystemInfosProviderSettings Settings
        {
            get => settings; internal set
            {
                if (Object.Equals(this.settings, value)) return;
                this.settings = value;
                // IsEnabled is read from these settings, so replacing them can change the reported
                // flag.
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(Settings));

            }
        }
    }
}
