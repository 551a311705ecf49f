/*
 * Keeps the list of configured device instances and the descriptors that can create them, and runs
 * the whole lifecycle of those devices. The first Init builds the descriptor list from registry
 * types that PluginFinder resolves, then loads devices from a per-device index or, if there is
 * none, from the legacy common settings; every Init then initialises each root device and hooks
 * the manager events. Each game frame, DataUpdate calls StartUpdate on every root device and the
 * DataUpdated event calls DataFrameDone. SaveSettings writes one file per device plus an index and
 * removes folders of instances that are gone. FinalizePlugin ends all devices in parallel, and it
 * runs when the application exits.
 */
using GameReaderCommon;
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using PropertyChanged;
using SerialDash;
using SimHub.Plugins;
using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.DeviceExtensions;
using SimHub.Plugins.Devices.Extensions;
using SimHub.Plugins.Devices.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TaltaZa;

namespace SimHub.Plugins.Devices
{
    /// <summary>
    /// These attributes register the class with the plugin manager under the name "Devices" and
    /// turn it on by default.
    /// </summary>
    [PluginName("Devices")]
    [CertifiedPlugin]
    [PluginDescription("Supports various devices (DashStudio plugin is required).")]
    [PluginAuthor("SimHub")]
    [AutoEnablebyDefaultPluginAttribute]
    [AddINotifyPropertyChangedInterface]
    public class DevicesPlugin : IDataPlugin, IMainMenu, IAsyncEnd, IWPFSettingsV2, ISettingPlugin, IDynamicActionPlugin, IReusable, ILimitedUIWidth
    {
        /// <summary>
        /// Held for the whole of FinalizePlugin, so a second call waits until every device of the
        /// first call has ended.
        /// </summary>
        private object disposeLock = new object();

        #region settings        

        /// <summary>
        /// Filled only by the legacy load path: saved devices whose type could not be converted or
        /// whose conversion threw.
        /// </summary>
        private List<DeviceSaveSettings> Orphans = new List<DeviceSaveSettings>();
        /// <summary>
        /// Index entries that had no data, an unknown type or a load error; SaveSettings adds them
        /// back to the new index, so their settings folders are kept and not deleted.
        /// </summary>
        private List<DeviceIndexInstance> OrphansIndexInstances = new List<DeviceIndexInstance>();

        /// <summary>
        /// Makes concurrent RequestReload calls swap list entries one at a time.
        /// </summary>
        object reloadLock = new object();

        /// <summary>
        /// Built on the first Init call only; it stays null until then, so every member that reads
        /// it needs Init to have run.
        /// </summary>
        public DevicesPluginSettings DevicesPluginSettings { get; private set; }

        public List<DeviceDescriptor> InstantiableDevices { get; private set; }
        public PluginManager PluginManager { get; set; }

        public int Priority => -1000;



        #region LEft menu (no longer supported)

        /// <summary>
        /// Nothing in this class assigns these three get-only properties, so they return null.
        /// </summary>
        public string IconName { get; }

        public ImageSource PictureIcon { get; }

        public string LeftMenuTitle { get; }

        #endregion

        #endregion


        #region Init

        /// <summary>
        /// Set after the first Init has built the settings, so later Init calls skip rebuilding and
        /// reloading.
        /// </summary>
        private bool initDone = false;


        #endregion

        /// <summary>
        /// Called at plugin manager stop, close/dispose anything needed here ! Plugins are rebuilt at game switch
        /// </summary>
        /// <param name="pluginManager"></param>
        public void End(PluginManager pluginManager)
        {
        }

        /// <summary>
        /// Expands each root device through GetInstances, so children of composite devices are
        /// included; evaluation is lazy and reads the live list.
        /// </summary>
        public IEnumerable<DeviceInstance> GetDevices()
        {
            return DevicesPluginSettings.Devices.SelectMany(i => i.GetInstances());
        }

        /// <summary>
        /// Searches only the root list, not nested instances, and returns null when no root device
        /// has this id.
        /// </summary>
        public DeviceInstance GetDevice(Guid instanceId)
        {
            return DevicesPluginSettings.Devices.Where(i => i.InstanceId == instanceId).FirstOrDefault();
        }

        /// <summary>
        /// With no source element, the plugin UI is opened first and its main control serves as the
        /// source for the add dialog.
        /// </summary>
        public async Task<DeviceInstance> ShowAddDevice(FrameworkElement source)
        {
            if (source == null)
            {
                PluginManager.Instance.ShowPluginUI<DevicesPlugin>();
                source = GetDevicesPluginMainControl();
            }

            return await GetDevicesPluginMainControl().ShowAddDevice(source);
        }

        /// <summary>
        /// Opens the plugin UI first when no source is given, then starts the import on the main
        /// control.
        /// </summary>
        public async Task ShowImportDevice(FrameworkElement source)
        {
            if (source == null)
            {
                PluginManager.Instance.ShowPluginUI<DevicesPlugin>();
                source = GetDevicesPluginMainControl();
            }

            await GetDevicesPluginMainControl().ImportDevice();
        }

        /// <summary>
        /// Looks up the descriptor by exact DeviceTypeID and returns null for an unknown type; when
        /// the main control returns a new instance, the plugin UI is shown again.
        /// </summary>
        public async Task<DeviceInstance> ShowAddDevice(FrameworkElement source, string deviceTypeId, bool requestName, bool autoName = false)
        {
            if (source == null)
            {
                PluginManager.Instance.ShowPluginUI<DevicesPlugin>();
                source = GetDevicesPluginMainControl();
            }


            var deviceDescriptor = DevicesPluginSettings.DeviceDescriptors.Where(i => i.DeviceTypeID == deviceTypeId).FirstOrDefault();
            if (deviceDescriptor != null)
            {
                DeviceInstance instance = await GetDevicesPluginMainControl().AddDevice(source, deviceDescriptor, requestName, autoName, onChange: false);
                if (instance != null)
                {
                    PluginManager.Instance.ShowPluginUI<DevicesPlugin>();
                }
                return instance;
            }
            return null;
        }

        /// <summary>
        /// Same flattening as GetDevices, filtered by type; for example
        /// GetDevices&lt;LedModuleDevice&gt;() yields only LED module instances, nested ones
        /// included.
        /// </summary>
        public IEnumerable<T> GetDevices<T>()
        {
            return DevicesPluginSettings.Devices.SelectMany(i => i.GetInstances())
                .OfType<T>();
        }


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
            // No device is updated once the application is exiting, while FinalizePlugin may be
            // ending them.
            if (!pluginManager.IsApplicationExiting)
            {
                // Devices receive the negated status: true exactly when GetMonitorPowerStatus()
                // returns false.
                bool monitorPowerStatus = pluginManager.GetMonitorPowerStatus() == false;
                // Loops over a snapshot, so a reload that replaces an entry in Devices during the
                // loop does not break the enumeration.
                foreach (var device in DevicesPluginSettings.Devices.ToList())
                {
                    device.StartUpdate(pluginManager, ref data, monitorPowerStatus);
                }
            }
        }



        /// <summary>
        /// Excluded from PropertyChanged weaving; it is created on first use by
        /// GetDevicesPluginMainControl and then reused.
        /// </summary>
        [DoNotNotify]
        private DevicesPluginMainControl devicesPluginMainControl;
        /// <summary>
        /// Read from the index in LoadDevices and written back by SaveSettings, where it also
        /// decides whether the per-device files are indented.
        /// </summary>
        private bool forceIndentedSaving;
        public bool ForceIndentedSaving { get => forceIndentedSaving; set { forceIndentedSaving = value; } }

        /// <summary>
        /// Detaches the port-scan handler first, then ends every root device on its own thread-pool
        /// task in the order StartEnd, EndExtensions, End. Each exception is logged for its own
        /// device, so one failure does not stop the others, and all tasks are awaited before the
        /// lock is released.
        /// </summary>
        public void FinalizePlugin()
        {
            lock (disposeLock)
            {
                SerialDash.ComportScanner.Instance.CanBeScanned -= SerialPortCanBeScanned;

                var tasks = DevicesPluginSettings.Devices.Select(device => Task.Run(() =>
                {
                    try
                    {
                        device.StartEnd();

                        device.EndExtensions(PluginManager.Instance);

                        device.End();
                    }
                    catch (Exception ex)
                    {
                        Logging.Current.Error(ex.ToString());
                    }
                })).ToArray();

                foreach (var task in tasks)
                {
                    task.Wait();
                }
            }
        }

        /// <summary>
        /// Returns the settings control, return null if no settings control is required
        /// </summary>
        /// <param name="pluginManager"></param>
        /// <returns></returns>
        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            // The deferred control builds the main control only when it is shown, and it shares
            // the cached instance with the other UI calls.
            return new TaltaZa.WPF.DeferredLoadingControl(() => GetDevicesPluginMainControl());
        }

        /// <summary>
        /// Created once on first call and reused, with the current settings object bound at
        /// creation.
        /// </summary>
        public DevicesPluginMainControl GetDevicesPluginMainControl()
        {
            return devicesPluginMainControl ?? (devicesPluginMainControl = new DevicesPluginMainControl()
            {
                DevicesPluginSettings = DevicesPluginSettings
            });

        }

        #region Overriden methods

        /// <summary>
        /// Called once after plugins startup
        /// Plugins are rebuilt at game changed
        /// </summary>
        /// <param name="pluginManager"></param>
        public void Init(PluginManager pluginManager)
        {
            // Both folders are created relative to the working directory; CreateDirectory does
            // nothing when they already exist.
            Directory.CreateDirectory("DevicesDefaults");
            Directory.CreateDirectory("DevicesDefaults\\Overrides");
            // Init may run more than once, as the plugin is rebuilt on game change, and each call
            // removes this handler and the event handlers below before adding them again. The settings and descriptors
            // are built only on the first call; device Init runs on every call.
            SerialDash.ComportScanner.Instance.CanBeScanned -= SerialPortCanBeScanned;
            SerialDash.ComportScanner.Instance.CanBeScanned += SerialPortCanBeScanned;


            if (!initDone)
            {
                // The descriptors must be set before LoadDevices, because ConvertToInstance
                // receives these settings to turn each saved type id into an instance.
                DevicesPluginSettings = new DevicesPluginSettings()
                {
                    DeviceDescriptors = GetDeviceDescriptors(),
                    DeviceExtensionsFilters = GetDeviceExtensionsFilters(),
                };

                LoadDevices();

                initDone = true;
            }

            // Runs on every Init call for each root device, including devices loaded by an earlier
            // call.
            foreach (var device in DevicesPluginSettings.Devices)
            {
                device.Init(pluginManager);
            }


            // Removing each handler before adding it keeps repeated Init calls from subscribing it
            // twice.
            pluginManager.DataUpdated -= PluginManager_DataUpdated;
            pluginManager.DataUpdated += PluginManager_DataUpdated;
            pluginManager.ApplicationExit -= PluginManager_ApplicationExit;
            pluginManager.ApplicationExit += PluginManager_ApplicationExit;
        }

        /// <summary>
        /// FinalizePlugin runs on a background task, so the exit event returns without waiting for
        /// the devices to end.
        /// </summary>
        private void PluginManager_ApplicationExit(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                FinalizePlugin();
            });
        }

        /// <summary>
        /// Called once the frame's data update is done; it calls DataFrameDone on every root
        /// device, on a snapshot, after StartUpdate in DataUpdate.
        /// </summary>
        private void PluginManager_DataUpdated(ref GameData data, PluginManager manager)
        {
            if (!manager.IsApplicationExiting)
            {
                foreach (var device in DevicesPluginSettings.Devices.ToList())
                {
                    device.DataFrameDone(manager);
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs only the descriptors, not the instances, against fresh ScanArgs for this port, and
        /// returns whatever PortIsBusy holds after all of them have run.
        /// </summary>
        public bool SerialPortIsKnownDevice(string port)
        {
            var args = new SerialDash.SerialDashController.ScanArgs(port);
            var enumerable = this.DevicesPluginSettings.DeviceDescriptors.ToList();
            foreach (var device in enumerable)
            {
                device.SerialPortCanBeScanned(this, args);
            }
            return args.PortIsBusy;
        }

        /// <summary>
        /// Handler for the scanner's CanBeScanned event: every descriptor and then every root
        /// instance gets the same args object, so any of them can mark the port, and all work on
        /// snapshots of the lists.
        /// </summary>
        void SerialPortCanBeScanned(object sender, SerialDashController.ScanArgs e)
        { 
            var enumerable = this.DevicesPluginSettings.DeviceDescriptors.ToList();
            foreach (var device in enumerable)
            {
                device.SerialPortCanBeScanned(sender, e);
            }

            var instancesEnumarable = this.DevicesPluginSettings.Devices.ToList();
            foreach (var instance in instancesEnumarable)
            {
                instance.SerialPortCanBeScanned(sender, e);
            }
        }

        /// <summary>
        /// Prefers the per-device index format; only when reading the index gives null does it fall
        /// back to the legacy single-settings format below.
        /// </summary>
        public void LoadDevices()
        {
            var savedSettings = DeviceIndexInstance.GetIndexPath().FromJsonFileWithVersionning<DevicesSaveReference>();

            if (savedSettings != null)
            {
                ForceIndentedSaving = savedSettings.ForceIndentedSaving;

                foreach (DeviceIndexInstance deviceId in savedSettings.Instances)
                {
                    try
                    {
                        // Each index entry points to its own settings file, which is read on its
                        // own, so one bad file does not stop the rest.
                        DeviceSaveSettings device = TaltaZa.JsonExtensions.FromJsonFile<DeviceSaveSettings>(deviceId.GetSettingsFile());


                        // An entry with no data is kept as an orphan, so the next save keeps it in
                        // the index.
                        if (device == null)
                        {
                            Logging.Current.Error($"Failed to reload device {deviceId?.InstanceId}, {deviceId?.DeviceTypeName}: no data could be loaded from {deviceId.GetSettingsFile()}");
                            OrphansIndexInstances.Add(deviceId);
                            continue;
                        }

                        // The id from the index replaces any id stored in the device file.
                        device.InstanceId = deviceId.InstanceId;

                        var importedDevice = device.ConvertToInstance(this.DevicesPluginSettings);
                        if (importedDevice != null)
                        {
                            // The first device loaded with a given InstanceId wins; later ones are
                            // logged as duplicates and dropped.
                            if (!this.DevicesPluginSettings.Devices.Any(j => j.InstanceId == importedDevice.InstanceId))
                            {
                                Logging.Current.Info("Loaded device : " + importedDevice.MainDisplayName + " (" + importedDevice.DeviceDescriptor.Name + ", " + importedDevice.DeviceDescriptor.DeviceTypeID + ")");
                                this.DevicesPluginSettings.Devices.Add(importedDevice);
                            }
                            else
                            {
                                Logging.Current.Error($"Duplicate device : {device.InstanceId} {device.DeviceTypeID} {device.DeviceTypeName}");
                            }
                        }
                        else
                        {
                            Logging.Current.Error("Unknown device type: " + device.DeviceTypeID + " " + device.DeviceTypeName);
                            // The InstanceId check against existing orphans is made only for
                            // unknown types; the null-data and exception paths add the entry
                            // without it.
                            if (!this.OrphansIndexInstances.Any(i => i.InstanceId == device.InstanceId))
                            {
                                OrphansIndexInstances.Add(deviceId);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Logging.Current.Error($"Failed to reload device {deviceId?.InstanceId}, {deviceId?.DeviceTypeName}:" + ex.ToString());
                        OrphansIndexInstances.Add(deviceId);
                    }

                }

                // The return skips the legacy path completely once an index has been read.
                return;
            }





            // Legacy path: reads the "Devices" common settings and uses an empty
            // DevicesSaveSettings when none exist.
            var settings = this.ReadCommonSettings("Devices", () => new DevicesSaveSettings());

            foreach (var device in settings.Devices)
            {
                try
                {
                    var importedDevice = device.ConvertToInstance(this.DevicesPluginSettings);
                    if (importedDevice != null)
                    {
                        if (!this.DevicesPluginSettings.Devices.Any(i => i.InstanceId == importedDevice.InstanceId))
                        {
                            Logging.Current.Info("Loaded device : " + importedDevice.MainDisplayName + " (" + importedDevice.DeviceDescriptor.Name + ", " + importedDevice.DeviceDescriptor.DeviceTypeID + ")");
                            this.DevicesPluginSettings.Devices.Add(importedDevice);
                        }
                        else
                        {
                            Logging.Current.Error($"Duplicate device : {device.InstanceId} {device.DeviceTypeID} {device.DeviceTypeName}");
                        }
                    }
                    else
                    {
                        Logging.Current.Error("Unknown device type: " + device.DeviceTypeID + " " + device.DeviceTypeName);
                        // Legacy devices that fail conversion go to Orphans and not to the index
                        // orphan list.
                        if (!Orphans.Any(i => i.InstanceId == device.InstanceId))
                        {
                            Orphans.Add(device);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Failed to reload device :" + ex.ToString());
                    Orphans.Add(device);
                    continue;
                }

            }

            // Restores the previously selected device from the legacy settings.
            this.DevicesPluginSettings.SelectedDeviceInstanceID = settings.LastActiveDevice;
        }

        #region Devices register



        /// <summary>
        /// Creates each registry type the resolver finds with its parameterless constructor and
        /// collects its descriptors. It then checks them, links variants and sorts them by name.
        /// Any failed check throws and is not caught here, so the exception leaves Init or
        /// RefreshDescriptors.
        /// </summary>
        static List<DeviceDescriptor> GetDeviceDescriptors()
        {
            var devices = new List<DeviceDescriptor>();
            var types = PluginFinder.GetResolver("DevicesPlugin", typeof(IDeviceDescriptorsRegistry)).GetPlugins();
            foreach (Type type in types)
            {
                IDeviceDescriptorsRegistry register = (IDeviceDescriptorsRegistry)Activator.CreateInstance(type);
                foreach (var desc in register.GetDevices())
                {
                    devices.Add(desc);
                }
            }

            // For example, two descriptors that both use DeviceTypeID "X" form a group of count 2,
            // and the whole load fails.
            if (devices.GroupBy(i => i.DeviceTypeID).Where(i => i.Count() > 1).ToList().Any())
            {
                throw new Exception("Duplicate descriptor !!");
            }

            // Every descriptor must allow at least one instance; a MaximumInstances of 0 or below
            // throws.
            if (devices.Where(i => i.MaximumInstances <= 0).ToList().Any())
            {
                throw new Exception("No maximum instances set");
            }


            // Each variant group may have at most one primary; descriptors with a null
            // VariantGroup are not counted.
            if (devices.Where(i => i.PrimaryVariant && i.VariantGroup != null).GroupBy(i => i.VariantGroup).Where(i => i.Count() > 1).ToList().Any())
            {
                throw new Exception("Duplicate primary descriptor for variant groups !!");
            }


            foreach (var device in devices)
            {
                // Each non-primary variant gets the primary of its group as parent; when the group
                // has no primary, FirstOrDefault gives null and the parent stays null.
                if (device.VariantGroup != null && device.PrimaryVariant == false)
                {
                    var primaryDevice = devices.FirstOrDefault(i => i.PrimaryVariant && i.VariantGroup == device.VariantGroup);
                    device.ParentVariantDescriptor = primaryDevice;
                }
            }



            // Sorting ignores case, so "abc" and "Abc" sort together; a descriptor with a null
            // Name would throw here.
            return devices.OrderBy(i => i.Name.ToLowerInvariant()).ToList();
        }

        static void CheckInstance(DeviceDescriptor deviceDescriptor, DeviceInstance instance)
        {
            if (instance is LedModuleDevice ledModule)
            {
                CheckOptions(deviceDescriptor, ledModule.ledModuleSettings);
            }
            else if (instance is CompositeDeviceInstance instanceComposite)
            {
                var instances = instanceComposite.GetInstances().Where(i => !(i is CompositeDeviceInstance));
                foreach (var subinstance in instances)
                {
                    CheckInstance(deviceDescriptor, subinstance);
                }
            }
        }

        static void CheckOptions(DeviceDescriptor deviceDescriptor, LedModuleSettings settings)
        {
            if (settings.Ledcount <= 0)
            {
                Logging.Current.Warn(deviceDescriptor.GetType().Name + ":" + deviceDescriptor.Name + ": ❌ No leds count");
            }
        }

        /// <summary>
        /// One instance is created for each resolved filter type, in the resolver's order, with no
        /// checks.
        /// </summary>
        static List<IDeviceExtensionFilter> GetDeviceExtensionsFilters()
        {
            var filters = new List<IDeviceExtensionFilter>();
            var types = PluginFinder.GetResolver("DevicesPluginExtensionsFilters", typeof(IDeviceExtensionFilter)).GetPlugins();
            foreach (Type type in types)
            {
                var filter = (IDeviceExtensionFilter)Activator.CreateInstance(type);

                filters.Add(filter);
            }
            return filters;
        }
        #endregion

        #region Data update

        /// <summary>
        /// An iterator: for each root device it yields the device's own actions and then those of
        /// its extensions; the snapshot is taken when enumeration starts.
        /// </summary>
        public IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            foreach (var device in DevicesPluginSettings.Devices.ToList())
            {
                foreach (var button in device.GetDynamicButtonActions())
                {
                    yield return button;
                }

                foreach (var action in device.DeviceExtensions.SelectMany(i => i.GetDynamicButtonActions()))
                {
                    yield return action;
                }
            }
        }
        #endregion

        /// <summary>
        /// Exact match on the type id; returns null when no descriptor has it.
        /// </summary>
        internal DeviceDescriptor GetDeviceDescriptor(string id)
        {
            return DevicesPluginSettings.DeviceDescriptors.Where(i => i.DeviceTypeID == id).FirstOrDefault();
        }

        /// <summary>
        /// Reads the previous index first to learn which instances existed, writes one file per
        /// current device and a new index, then removes folders of previous instances that the new
        /// index no longer lists.
        /// </summary>
        public void SaveSettings()
        {
            var settings = DeviceIndexInstance.GetIndexPath().FromJsonFileWithVersionning<DevicesSaveReference>();

            DevicesSaveReference indexSavedSettings = new DevicesSaveReference()
            {
                ForceIndentedSaving = ForceIndentedSaving
            };

            foreach (var device in DevicesPluginSettings.Devices)
            {
                try
                {
                    // The entry joins the index before its file is written, so a device whose
                    // write throws stays in the index and its folder is not deleted.
                    DeviceIndexInstance instance = new DeviceIndexInstance(device);
                    indexSavedSettings.Instances.Add(instance);
                    device.ToDeviceSaveSettings().ToJsonFileWithVersionning(instance.GetSettingsFile(), forceIndented: indexSavedSettings.ForceIndentedSaving);
                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Failed to save device :" + ex.ToString());
                }
            }
            indexSavedSettings.Instances.AddRange(OrphansIndexInstances);
            indexSavedSettings.LastActiveDevice = this.DevicesPluginSettings.SelectedDeviceInstanceID;
            // The index file is always indented, whatever ForceIndentedSaving says.
            indexSavedSettings.ToJsonFileWithVersionning(DeviceIndexInstance.GetIndexPath(), forceIndented: true);


            if (settings != null)
            {
                // For example, if the old index held A and B and the new one holds only A, B's
                // settings folder is deleted; a failed deletion is logged and the loop goes on.
                foreach (var toDelete in settings.Instances.Where(i => !indexSavedSettings.Instances.Any(j => j.InstanceId == i.InstanceId)))
                {
                    try
                    {
                        if (Directory.Exists(toDelete.GetSettingsPath()))
                        {
                            FileOP.DeleteDirectory(toDelete.GetSettingsPath(), true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.Current.Error("could not delete device settings file for :" + JsonConvert.SerializeObject(toDelete)   +" " + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate while the root list changes.
        /// </summary>
        internal IEnumerable<DeviceInstance> GetRootDevices()
        {
            return DevicesPluginSettings.Devices.ToList();
        }

        /// <summary>
        /// Rebuilds the device by turning it into save settings and converting that back into an
        /// instance, then swaps it into the root list under the lock, keeping the selection and the
        /// Enabled state. Afterwards it ends the old instance in the background. For a device not
        /// in the root list it returns null and ends nothing.
        /// </summary>
        internal async Task<DeviceInstance> RequestReload(DeviceInstance device)
        {
            DeviceInstance newInstance = null;
            // The match is by reference, not by InstanceId.
            var currentInstance = DevicesPluginSettings.Devices.Where(i => i == device).FirstOrDefault();
            var isSelectedDevice = DevicesPluginSettings.SelectedDeviceInstance == currentInstance;
            if (currentInstance != null)
            {
                lock (reloadLock)
                {
                    var saveIndexInstance = new DeviceIndexInstance(currentInstance);

                    DeviceInstance newReloadedInstance = device.ToDeviceSaveSettings().ConvertToInstance(this.DevicesPluginSettings);
                    var currentEnabled = currentInstance.Enabled;

                    // Both instances are disabled while the list entry is swapped; the new one
                    // then takes back the old instance's Enabled value.
                    currentInstance.Enabled = false;
                    newReloadedInstance.Enabled = false;

                    this.DevicesPluginSettings.Devices.Replace(currentInstance, newReloadedInstance);
                    if (isSelectedDevice)
                    {
                        this.DevicesPluginSettings.SelectedDeviceInstance = newReloadedInstance;
                    }

                    newReloadedInstance.Enabled = currentEnabled;

                    // Listeners of the old instance are told about its replacement before the old
                    // instance is ended.
                    currentInstance.RaiseDeviceReloaded(newReloadedInstance);

                    newInstance = newReloadedInstance;
                }
            }

            // End runs after the lock is released and off the calling thread.
            await Task.Run(() =>
            {
                currentInstance?.End();
                
            });

            return newInstance;
        }

        /// <summary>
        /// Returns the first descriptor that matches the predicate, or null.
        /// </summary>
        internal DeviceDescriptor FindDescriptor(Func<DeviceDescriptor, bool> predicate)
        {
            return DevicesPluginSettings.DeviceDescriptors.FirstOrDefault(predicate);
        }

        /// <summary>
        /// Descriptors are refreshed first so that a newly installed one can be found; each
        /// descriptor whose content guid matches starts one instantiation, and these are awaited
        /// one after another.
        /// </summary>
        internal async Task AddInstalledDeviceById(FrameworkElement ui, string deviceId)
        {
            this.RefreshDescriptors();
            foreach (var desc in this.DevicesPluginSettings.DeviceDescriptors)
            {
                if (desc is Registry.DescriptorBuilder.IDescriptorBasedDevice customDesc && customDesc.IsSameDescriptorContentGuid(deviceId))
                {
                    var descriptorContent = customDesc.GetDescriptorContent();
                    await descriptorContent.InstantiateDevice(ui);
                }
            }
        }

        /// <summary>
        /// Replaces the whole descriptor list with a freshly resolved and checked one; the same
        /// exceptions as in Init can be thrown.
        /// </summary>
        internal void RefreshDescriptors()
        {
            DevicesPluginSettings.DeviceDescriptors = DevicesPlugin.GetDeviceDescriptors();
        }
    }
}
