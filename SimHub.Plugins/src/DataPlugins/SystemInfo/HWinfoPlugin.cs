/*
 * Publishes HWiNFO sensor readings as SimHub properties using a timer rather than the game-data
 * loop. Init reads the sensors once and then starts a 500 ms timer. Each tick publishes a
 * processor figure and launches a background poll if none is running. A poll takes a snapshot from
 * the shared-memory provider, names each reading by group, type and label, and registers or
 * updates it through SetPropertyValue. SetPropertyValue registers each name once and keeps the
 * latest value in Values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GameReaderCommon;
using SimHub.Plugins.DataPlugins.SystemInfo.HWInfo;
using SimHub;
using SimHub.Plugins;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Controls.Primitives;
using SimHub.Plugins.DataPlugins.SystemInfo;
using TaltaZa.WPF;
using System.ComponentModel;

namespace SimHub.Plugins.DataPlugins.SystemInfo
{
    [CertifiedPlugin]
    [SystemInfosProviderName("HWiNFO64")]
    public class HWinfoPlugin : IPlugin, IDataPlugin, ISystemInfosPlugin, INotifyPropertyChanged, ISubPlugin
    {
        private PluginManager _PluginManager;
        private bool _IsConnected;
        private System.Collections.Generic.Dictionary<string, object> Values;
        private Timer timer;
        private Task pollTask;
        private HWiNFOSharedMemory provider;

        /// <summary>
        /// Most recent snapshot from the provider. It is replaced on every poll.
        /// </summary>
        private HWiNFO data;


        public PluginManager PluginManager { get => _PluginManager; set { if (Object.Equals(_PluginManager, value)) return; _PluginManager = value;  RaisePropertyChanged(new PropertyChangedEventArgs(nameof(PluginManager))); } }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get { return "OpenHardwareMonitor"; } }

        public HybridSortedObservableCollection<SystemInfoEntry> AvailableProperties { get; }
        /// <summary>
        /// The value comes from each poll's snapshot, and a change is announced only when the value
        /// flips.
        /// </summary>
        public bool IsConnected { get { return _IsConnected; } set { if (_IsConnected == value) return; _IsConnected = value; RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsConnected))); } }

        public void NotifyChange()
        {
          Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    foreach(var item in AvailableProperties)
                    {
                        item.NotifyChange();
                    }
                });
        }

        public void End(PluginManager pluginManager)
        {

           // Stopping the timer prevents new polls, but End does not wait for a poll that is
           // already running.
           timer.Stop();
        }

        /// <summary>
        /// Empty because polling is driven by the timer started in Init.
        /// </summary>
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {

        }

        public void Init(PluginManager pluginManager)
        {
            // The property is set before the first poll, because SetPropertyValue attaches
            // delegates through it.
            PluginManager = pluginManager;
            PollSensorsData();

            timer = new Timer();
            timer.Interval = 500;
            timer.Elapsed += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, ElapsedEventArgs e)
        {
            GetCPUUsage.CallCPU();

            // Published on every tick, whether or not HWiNFO is connected.
            PluginManager.SetPropertyValue("SimHubProcessor", this.GetType(), GetCPUInfo.GetInfoMinute());

            // A new poll starts only when none is in flight, so slow polls never overlap and ticks
            // in between skip polling.
            if (pollTask == null || pollTask.IsCompleted || pollTask.IsFaulted)
            {
                pollTask = new Task(() =>
                {
                    try
                    {
                        PollSensorsData();
                    }
                    finally
                    {
                        // Clearing the task in finally lets the next tick start a poll even after
                        // this one throws.
                        pollTask = null;
                    }
                });
                pollTask.Start();
            }

        }

        private string Clean(string value)
        {
            // Strips square brackets. For example, "[CPU]" becomes "CPU".
            return value.Replace("[", "").Replace("]", "");
        }

        private void PollSensorsData()
        {
            data = provider.GetData();

            // A null snapshot counts as disconnected.
            IsConnected = data?.Connected ?? false;

            if (IsConnected)
            {
                foreach (var group in data.SensorsByGroup)
                {
                    foreach (var sensorInGroup in group.SensorsByType)
                    {
                        foreach (var sensorReading in sensorInGroup.Value)
                        {
                            // Names take the form "group - type - labelunit". For example, group
                            // "[CPU]", type "Temperature", label "Core" and unit "C" give "CPU -
                            // Temperature - CoreC".
                            SetPropertyValue($"{Clean(group.SensorGroupName)} - {sensorInGroup.Key} - {Clean(sensorReading.Label)}{Clean(sensorReading.Unit)}", GetType(), sensorReading.Value);
                        }
                    }
                }
            }

            // This runs even when disconnected, so the UI re-reads the values it already holds.
            NotifyChange();
        }

        public void SetPropertyValue(string name, Type pluginType, object value)
        {
            // Registration happens once per name. Later calls only overwrite the stored value,
            // which the attached delegate reads.
            if (!Values.ContainsKey(name) && !AvailableProperties.Any(i => i.Name == name))
            {
                Values[name] = value;
                Application.Current.Dispatcher.Invoke(() => { AvailableProperties.Add(new SystemInfoEntry { Name = name, ValueProvider = () => Values[name] }); });

                PluginManager.AttachDelegate(name, GetType(), () => Values[name]);
            }
            Values[name] = value;
        }

#region Implementation of INotifyPropertyChange

        public HWinfoPlugin()
        {
            AvailableProperties = new HybridSortedObservableCollection<SystemInfoEntry> { KeySelector = i => i.Name };
            Values = new Dictionary<string, object>();
            provider = new HWiNFOSharedMemory();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        protected void RaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            var handler = this.PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
        #endregion
    }
}
