/*
 * Publishes machine metrics as properties. Uptime and CPU load are refreshed on every DataUpdate.
 * A 1 s timer updates the SimHub process CPU figure and starts a background poll when none is
 * running. The poll reads memory load and, no more than once per 10 s, the details of fixed
 * drives, published as numbered Drive properties. Init must run first: it creates the timer,
 * attaches the fixed properties, lists the drives, and enables the timer only after an initial
 * poll. Overlapping polls are skipped through a type-wide monitor.
 */
using GameReaderCommon;
using MSI.Afterburner;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using TaltaZa;
using TaltaZa.WPF;

namespace SimHub.Plugins.DataPlugins.SystemInfo
{
    [PluginAuthor("SimHub")]
    [PluginName("System Info")]
    [CertifiedPlugin]
    [SystemInfosProviderName("SimHub")]
    public class SystemInfoPlugin : IPlugin, IDataPlugin, ISystemInfosPlugin, INotifyPropertyChanged, ISubPlugin
    {

        public string Name => "SimHub";

        public event PropertyChangedEventHandler PropertyChanged;
        public HybridSortedObservableCollection<SystemInfoEntry> AvailableProperties { get; } = new HybridSortedObservableCollection<SystemInfoEntry>() { KeySelector = i => i.Name };

        /// <summary>
        /// Backs the delegates registered by SetPropertyValue, which read the latest stored value
        /// each time they are called.
        /// </summary>
        private Dictionary<string, object> Values = new Dictionary<string, object>();

        private Timer timer;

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

        /// <summary>
        /// The first call for a name stores the value, adds a list entry on the dispatcher thread,
        /// and registers a delegate with PluginManager. Later calls only overwrite the stored
        /// value, which the delegates pick up on their next read.
        /// </summary>
        public void SetPropertyValue(string name, Type pluginType, object value)
        {
            if (!Values.ContainsKey(name) && !AvailableProperties.Any(i => i.Name == name))
            {
                Values[name] = value;
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    AvailableProperties.Add(new SystemInfoEntry
                    {
                        Name = name,

                        ValueProvider = () => Values[name]
                    });

                });
                PluginManager.AttachDelegate(name, GetType(), () => Values[name]);
            }
            Values[name] = value;
        }

        public PluginManager PluginManager { get; set; }

        public IEnumerable<DriveInfo> Drives { get; private set; }

        /// <summary>
        /// Always reported as connected, since the values come from the operating system and not
        /// from an external tool.
        /// </summary>
        public bool IsConnected => true;

        private AttachedProperty<TimeSpan> UptimeProperty = new AttachedProperty<TimeSpan>();
        private AttachedProperty<double> AttachedCPULoadPercent = new AttachedProperty<double>();
        private AttachedProperty<double> AttachedMemoryLoadPercent = new AttachedProperty<double>();
        private AttachedProperty<double> AttachedSimHubProcessor = new AttachedProperty<double>();

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern ulong GetTickCount64();
        /// <summary>
        /// Milliseconds since boot: 90,000,000 ms gives 1 day and 1 hour.
        /// </summary>
        public static TimeSpan GetUpTime()
        {
            return TimeSpan.FromMilliseconds(GetTickCount64());
        }

        
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            UptimeProperty.Value = GetUpTime();
            // Rounded to two decimals, so 37.4567 becomes 37.46.
            AttachedCPULoadPercent.Value = Math.Round((double)CPUUsage.GetCpuUsage(), 2);
        }

        public void End(PluginManager pluginManager)
        {
            timer.Stop();
        }

        public void Init(PluginManager pluginManager)
        {
            PluginManager = pluginManager;

            // Ticks every 1000 ms, but the timer stays disabled until the initial poll below has
            // finished.
            timer = new Timer()
            {
                Interval = 1000,
            };
            timer.Elapsed += Timer_Tick;

            PluginManager.AttachProperty("Uptime", GetType(), UptimeProperty);
            // GetDrives runs once here, while the Where filter runs again on each enumeration over
            // the same DriveInfo objects. Drives added later are therefore never seen.
            Drives = DriveInfo.GetDrives().Where(drive => drive.IsReady && drive.DriveType == DriveType.Fixed);
            PluginManager.AttachProperty("SimHubProcessor", GetType(), AttachedSimHubProcessor);
            PluginManager.AttachProperty("CPULoadPercent", GetType(), AttachedCPULoadPercent);
            PluginManager.AttachProperty("MemoryLoadPercent", GetType(), AttachedMemoryLoadPercent);



            // The first poll runs off the calling thread. Because lastDrivePoll was set when the
            // object was built, that poll normally skips the drives, and the Drive properties
            // first appear on a tick more than 10 s later.
            Task.Factory.StartNew(() =>
            {
                PollSensorsData();
                GetCPUUsage.CallCPU();

                timer.Enabled = true;
            });


        }
        /// <summary>
        /// System.Timers raises this on a thread-pool thread.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            GetCPUUsage.CallCPU();

            AttachedSimHubProcessor.Value = Math.Round(GetCPUInfo.GetInfoMinute(), 2);

            // pollTask works as a single-flight flag: a new poll starts only after the previous
            // one has cleared it in its finally block.
            if (pollTask == null)
            {
                pollTask = new Task(() =>
                {
                    try
                    {
                        PollSensorsData();
                    }
                    finally
                    {
                        pollTask = null;
                    }

                });
                pollTask.Start();
            }
        }

        private Task pollTask = null;
        private DateTime lastDrivePoll = DateTime.UtcNow;
        private int memoryLoadFailures = 0;


        [System.Runtime.InteropServices.DllImport("Shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern Int64 StrFormatByteSize(
            Int64 fileSize, System.Text.StringBuilder buffer, int bufferSize);

        /// <summary>
        /// Uses an 11-character buffer for the Windows-formatted size, where 1536 bytes gives "1.50
        /// KB".
        /// </summary>
        public static string StrFormatByteSize(Int64 filesize)
        {
            StringBuilder sb = new StringBuilder(11);
            StrFormatByteSize(filesize, sb, sb.Capacity);
            return sb.ToString();
        }
        private void PollSensorsData()
        {
            // TryEnter returns at once when another poll holds the lock. Locking on the type
            // object means the lock is shared by every instance.
            if (System.Threading.Monitor.TryEnter(typeof(SystemInfoPlugin)))
            {
                try
                {
                    int driveid = 1;
                    try
                    {
                        // After three failures, memory load is no longer read, and the error is
                        // logged exactly once, on the third failure.
                        if (memoryLoadFailures < 3)
                        {
                            double usedmem = MemoryUsage.GetMemoryUsage();
                            AttachedMemoryLoadPercent.Value = Math.Round(usedmem, 2);
                        }
                    }
                    catch
                    {
                        memoryLoadFailures++;
                        if (memoryLoadFailures == 3)
                        {
                            Logging.Current.Error("Could not retrieve memory load.");
                        }
                    }

                    try
                    {

                        // Drive details are refreshed at most once every 10 s, even though polls
                        // run every second.
                        if ((DateTime.UtcNow - lastDrivePoll).TotalSeconds > 10)
                        {
                            lastDrivePoll = DateTime.UtcNow;

                            foreach (var drive in Drives)
                            {
                                // Checked again because a drive listed at Init may have become
                                // unavailable since then.
                                if (drive.IsReady && drive.DriveType == DriveType.Fixed)
                                {

                                    // driveid counts ready fixed drives in enumeration order.
                                    // CreatedDrives makes sure the properties for each number are
                                    // created only once, because CreateAndAttach would throw on a
                                    // duplicate name.
                                    if (CreatedDrives.Add(driveid))
                                    {
                                        CreateAndAttach<string>($"Drive{driveid}_Name");
                                        CreateAndAttach<string>($"Drive{driveid}_Format");
                                        CreateAndAttach<string>($"Drive{driveid}_Label");

                                        CreateAndAttach<double>($"Drive{driveid}_FreeSpace");
                                        CreateAndAttach<double>($"Drive{driveid}_TotalSpace");
                                        CreateAndAttach<string>($"Drive{driveid}_FreeSpaceText");
                                        CreateAndAttach<string>($"Drive{driveid}_TotalSpaceText");
                                        CreateAndAttach<double>($"Drive{driveid}_FreeSpacePercent");

                                    }

                                    Update($"Drive{driveid}_Name", drive.Name);
                                    Update($"Drive{driveid}_Format", drive.DriveFormat);
                                    Update($"Drive{driveid}_Label", drive.VolumeLabel);

                                    Update<double>($"Drive{driveid}_FreeSpace", drive.TotalFreeSpace);
                                    Update($"Drive{driveid}_FreeSpaceText", StrFormatByteSize(drive.TotalFreeSpace));

                                    Update<double>($"Drive{driveid}_TotalSpace", drive.TotalSize);
                                    Update($"Drive{driveid}_TotalSpaceText", StrFormatByteSize(drive.TotalSize));

                                    // With 250,000,000,000 bytes free out of 1,000,000,000,000,
                                    // this gives 25.
                                    Update($"Drive{driveid}_FreeSpacePercent", Math.Round(drive.TotalFreeSpace / (double)drive.TotalSize * 100, 2));


                                    driveid++;
                                }
                            }
                        }

                    }
                    catch
                    {

                    }
                    // Runs after every poll that got the lock, including polls that skipped the
                    // drives.
                    NotifyChange();
                }
                finally
                {
                    System.Threading.Monitor.Exit(typeof(SystemInfoPlugin));
                }
            }
            else
            {
                Logging.Current.Debug("System info polling skipped, previous polling was already running");
            }

        }

        HashSet<int> CreatedDrives = new HashSet<int>();
        private Dictionary<string, AttachedPropertyBase> AttachedProperties = new Dictionary<string, AttachedPropertyBase>();
        /// <summary>
        /// Throws when the name was never created. T must match the type used in CreateAndAttach,
        /// otherwise the cast yields null. Inside PollSensorsData, the surrounding catch absorbs
        /// either failure.
        /// </summary>
        private void Update<T>(string name, T value)
        {

            var prop = AttachedProperties[name];
            (prop as AttachedProperty<T>).Value = value;
        }

        /// <summary>
        /// Dictionary.Add throws when the name already exists, which is why callers guard with
        /// CreatedDrives.
        /// </summary>
        private void CreateAndAttach<T>(string name)
        {
            var newprop = new AttachedProperty<T>();
            AttachedProperties.Add(name, newprop);
            PluginManager.AttachProperty(name, GetType(), newprop);


        }
    }
}
