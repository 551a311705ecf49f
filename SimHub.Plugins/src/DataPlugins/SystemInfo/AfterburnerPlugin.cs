/*
 * Reads GPU and other hardware sensor values from the MAHMSharedMemory hardware monitor when that
 * shared memory exists, and publishes each sensor source as a property under three names: per GPU,
 * GLOBAL, and a bare name. Only the bare names are added to AvailableProperties. DataUpdate starts
 * a background refresh every 0.5 s while connected, or every 2 s while not. Each refresh calls
 * Connect, which tries at most once every 5 s, then clears both caches under hmlock and asks the
 * UI entries to re-read. Property delegates fill the caches lazily, so each source is reloaded at
 * most once per refresh cycle, whatever the number of reads.
 */
using GameReaderCommon;
using MSI.Afterburner;
using Newtonsoft.Json.Linq;
using PropertyChanged;
using SimHub.Plugins.Styles;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.WPF;


namespace SimHub.Plugins.DataPlugins.SystemInfo
{
    [SystemInfosProviderName("Afterburner")]
    public class AfterburnerPlugin : IPlugin, IDataPlugin, ISystemInfosPlugin, INotifyPropertyChanged, ISubPlugin
    {


        /// <summary>
        /// Serialises cache clearing in the refresh task with disconnecting in End. The value
        /// delegates read the caches without taking it.
        /// </summary>
        private object hmlock = new object();

        /// <summary>
        /// Only the presence of a key matters: it marks that a GPU or a source has already been
        /// reloaded since the last clear, so the reload call runs once per refresh.
        /// </summary>
        private ConcurrentDictionary<string, bool> ReloadCache = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Holds the last value read per property name. Between two refreshes every read returns
        /// the same cached value, and the first read after a clear triggers the reload.
        /// </summary>
        private ConcurrentDictionary<string, object> ValueCache = new ConcurrentDictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public HybridSortedObservableCollection<SystemInfoEntry> AvailableProperties { get; } = new HybridSortedObservableCollection<SystemInfoEntry>() { KeySelector = i => i.Name };
        public HardwareMonitor HardwareMonitor { get; private set; }
        /// <summary>
        /// Becomes non-null when a connection attempt gets past the shared memory check, and is
        /// reset to null whenever connecting, refreshing or disconnecting throws.
        /// </summary>
        public bool IsConnected => HardwareMonitor != null;

        /// <summary>
        /// Written by DataUpdate to space out background refreshes.
        /// </summary>
        public DateTime LastRefresh { get;  set; }
        public DateTime LastTry { get; private set; }

        public string Name => "Afterburner";


        public PluginManager PluginManager { get; set; }


        /// <summary>
        /// The entry is added to the list only when it is not hidden and its name is not already
        /// listed. PluginManager receives the delegate on every call, hidden or not.
        /// </summary>
        public void AttachDelegate<T>(string name, Type pluginType, Func<T> valueProvider, string description = null, bool hidden = false, SupportStatus supportStatus = SupportStatus.Supported)
        {
            if (!hidden && !AvailableProperties.Any(i => i.Name == name))
            {
                // Invoke runs the add on the WPF dispatcher thread and waits for it, so the entry
                // is in the list before the method returns.
                System.Windows.Application.Current.Dispatcher.Invoke( () =>
                {
                    AvailableProperties.Add(new SystemInfoEntry
                    {
                        Name = name,
                        ValueProvider = () => valueProvider(),
                    });
                });
            }

            PluginManager.AttachDelegate(name, pluginType, valueProvider,null ,false, supportStatus);
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {

            // When connected and LastRefresh is 10:00:00.0, a call at 10:00:00.4 does nothing and
            // a call at 10:00:00.6 starts a refresh. While disconnected, the gap is 2 s.
            if (LastRefresh.AddSeconds(HardwareMonitor != null ? 0.5 : 2) < DateTime.UtcNow)
            {
                // Stamped before the task starts, so later calls in the same window do not queue
                // more tasks.
                LastRefresh = DateTime.UtcNow;
                // Not awaited, so connection attempts and cache clearing stay off the thread that
                // calls DataUpdate.
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    Connect();
                    if (HardwareMonitor != null)
                    {
                        try
                        {

                            lock (hmlock)
                            {
                                try
                                {
                                    // After this, the next read of any property reloads its source
                                    // from the monitor and caches the result again.
                                    ReloadCache.Clear();
                                    ValueCache.Clear();
                                    NotifyChange();

                                }
                                catch
                                {
                                    // Dropping the monitor makes the next refresh go through
                                    // Connect again.
                                    HardwareMonitor = null;
                                }
                            }
                        }
                        catch { }
                    }
                });
            }
        }

        public void End(PluginManager pluginManager)
        {
            // Taking the same lock as the refresh task keeps the disconnect from running while the
            // caches are being cleared.
            lock (hmlock)
            {
                try
                {
                    if (HardwareMonitor != null)
                    {
                        HardwareMonitor.Disconnect();
                        HardwareMonitor = null;
                    }
                }
                catch
                {
                    HardwareMonitor = null;
                }
            }
        }


        public void Init(PluginManager pluginManager)
        {
            // Uses the PluginManager property rather than the argument, so that property has to be
            // assigned before Init runs.
            PluginManager.AttachDelegate("AfterburnerConnected", GetType(), () => HardwareMonitor != null);

            // LastTry still has its default value, so this first attempt passes the 5 s throttle.
            Connect();

        }

        public void NotifyChange()
        {
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                foreach (var item in AvailableProperties)
                {
                    item.NotifyChange();
                }
            });
        }

        private void Connect()
        {

            // Once connected, no further attempts are made, so the properties are registered only
            // once per successful connection.
            if (HardwareMonitor == null)
            {
                if (LastTry.AddSeconds(5) < DateTime.UtcNow)
                {
                    LastTry = DateTime.UtcNow;
                    try
                    {
                        // When the shared memory is absent, nothing is created and the next
                        // attempt waits for the 5 s throttle.
                        if (!MemoryMappedFileExtensions.Exists("MAHMSharedMemory"))
                        {
                            HardwareMonitor = null;
                            return;
                        }
                        HardwareMonitor = new HardwareMonitor();
                        HardwareMonitor.Connect();
                        // Loads all entries so that GpuEntries and Entries are filled before the
                        // properties are registered.
                        HardwareMonitor.ReloadAll();

                        // These indexes are used below to pick out sources that belong to none of
                        // the listed GPUs.
                        var gpuindexes = HardwareMonitor.GpuEntries.Select(i => i.Index).ToList();
                        foreach (var gpu in HardwareMonitor.GpuEntries) { 
                            // A local copy that the value closures capture.
                            var gpuindex = gpu.Index;
                            foreach (var src in HardwareMonitor.Entries.Where(i => i.GPU == gpu.Index).ToList())
                            {
                                   // For GPU index 0, SrcName "GPU1 temperature" and unit "°C":
                                   // the spaces become "GPU1_temperature", then "GPU1_" becomes
                                   // "GPU_", and with the unit suffix the result is
                                   // "GPU1.GPU_temperature_Degrees".
                                   var entryname="GPU" + (gpuindex + 1).ToString() +"."+ src.SrcName.Replace(" ", "_").Replace( "GPU" + (gpuindex+1).ToString()+"_","GPU_" ) + unitToName(src.SrcUnits);
                                          
                                    AttachDelegate(entryname, typeof(AfterburnerPlugin), () =>
                                    {
                                        return ValueCache.GetOrAdd(entryname, k =>
                                        {
                                            // Keyed by GPU, so the first read of any source on
                                            // that GPU reloads the whole GPU once, and the other
                                            // sources of that GPU reuse it until the next clear.
                                            ReloadCache.GetOrAdd("gpu" + gpuindex, l =>
                                            {
                                                HardwareMonitor.ReloadGpuEntry(gpuindex);  
                                                return true; 
                                            });
                                            // Null-conditional access yields null when the monitor
                                            // was dropped or the entry is no longer found.
                                            return HardwareMonitor?.GetEntry(gpuindex, src.SrcName)?.Data;
                                        });
                                    }, hidden: true);
                                
                                
                                
                            }
                        }




                        // Sources whose GPU index matches none of the GPU entries, published with
                        // a GLOBAL prefix.
                        foreach (var src in HardwareMonitor.Entries.Where(i => !gpuindexes.Contains(i.GPU)).ToList())
                        {
                            // SrcName "Frame rate" with unit "FPS" becomes
                            // "GLOBAL.Frame_rate_FPS".
                            var entryname="GLOBAL." +  src.SrcName.Replace(" ", "_") + unitToName(src.SrcUnits);
                            AttachDelegate(entryname, typeof(AfterburnerPlugin), () =>
                            {
                                    return ValueCache.GetOrAdd(entryname, k =>
                                    {
                                        // Reload is tracked per source here, so each global source
                                        // reloads only itself once per refresh.
                                        ReloadCache.GetOrAdd("GPU" + src.GPU.ToString() + "|" + src.SrcName, (l) =>
                                        {

                                            HardwareMonitor.ReloadEntry(src.GPU, src.SrcName);
                                        
                                            return true;
                                       
                                        });
                                        return HardwareMonitor?.GetEntry(src.GPU, src.SrcName)?.Data;
                                    });
                            }, hidden: true);
                            
                        }

                        // Every source, GPU ones included, also gets a bare name, and these are
                        // the entries shown in the list. When two sources share a name and unit,
                        // the list keeps only the first one.
                        foreach (var src in HardwareMonitor.Entries)
                        {
                            var entryname = src.SrcName.Replace(" ", "_") + unitToName(src.SrcUnits);
                            AttachDelegate(entryname, typeof(AfterburnerPlugin), () =>
                            {
                                    return ValueCache.GetOrAdd(entryname, k =>
                                    {
                                        // The "entry" prefix keeps these reload markers apart from
                                        // the GLOBAL ones, so each naming form reloads its own
                                        // source.
                                        ReloadCache.GetOrAdd("entry" + src.GPU.ToString() + "|" + src.SrcName, (l) =>
                                        {

                                            HardwareMonitor.ReloadEntry(src.GPU, src.SrcName);
                                            
                                            return true;
                              
                                        });
                                        return HardwareMonitor?.GetEntry(src.GPU, src.SrcName)?.Data;
                                    });
                            });
                        }


                    }
                    catch
                    {
                        // Any failure during connection or registration leaves the plugin
                        // disconnected until the next attempt 5 s later.
                        HardwareMonitor = null;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a unit to a name suffix: "%" gives "_Percent", "°C" gives "_Degrees", "" gives
        /// nothing, and any other unit such as "MHz" gives "_MHz".
        /// </summary>
        private string unitToName(string unit)
        {
            if (unit == "%") { return "_Percent"; }
            if (unit == "°C") { return "_Degrees"; }

            if (unit == "") { return ""; }

            return "_" + unit;
        }
    }
}
