/*
 * Watches for unpaired Bluetooth LE devices. Each one the watcher adds or updates is connected to,
 * and its GATT services and characteristics are read into a BTDevice. Every device read goes into
 * the discovered list and raises DeviceScanned. A subclass's CheckServices decides which devices
 * also count as known and raise DeviceAdded. One lock guards both lists, and the watcher restarts
 * whenever it stops until Dispose is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

namespace SimHub.Bluetooth
{
    public abstract class DeviceLister : IDisposable
    {
        private DeviceWatcher deviceWatcher;
        /// <summary>
        /// Set only by Dispose, so that the Stopped handler stops restarting the watcher.
        /// </summary>
        private bool exiting;
        private List<BTDevice> KnownDevices;

        /// <summary>
        /// One entry per Id for every device read, accepted or not; an entry whose status is
        /// Success is never read again.
        /// </summary>
        private List<BTDevice> DiscoveredDevices;
        /// <summary>
        /// Guards both lists against concurrent watcher callbacks and callers of
        /// GetAllFoundDevices.
        /// </summary>
        private readonly object devicesLock = new object();

        public event EventHandler<BTDevice> DeviceAdded;
        public event EventHandler<BTDevice> DeviceScanned;


        public DeviceLister()
        {
            KnownDevices = new List<BTDevice>();
            DiscoveredDevices = new List<BTDevice>();
            string[] requestedProperties = { "System.Devices.Aep.DeviceAddress",
                                             "System.Devices.Aep.IsConnected" };
            deviceWatcher = DeviceInformation.CreateWatcher(BluetoothLEDevice.GetDeviceSelectorFromPairingState(false),
                requestedProperties, DeviceInformationKind.AssociationEndpoint);
            deviceWatcher.Added += DeviceWatcher_Added;
            deviceWatcher.Updated += DeviceWatcher_Updated;
            deviceWatcher.Stopped += DeviceWatcher_Stopped;


        }

        public List<BTDevice> GetAllFoundDevices()
        {
            // Returns a copy, so callers can enumerate it while callbacks keep adding; the
            // BTDevice objects inside are shared and may still be refilled by a retry.
            lock (devicesLock) return DiscoveredDevices.ToList();
        }

        public void Start()
        {
            deviceWatcher.Start();
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            CheckDevice(args.Id);
        }

        private void DeviceWatcher_Stopped(DeviceWatcher sender, object args)
        {
            // Any stop not caused by Dispose restarts the watcher, so scanning keeps going.
            if (!exiting)
            {
                deviceWatcher.Start();
            }
        }

        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            CheckDevice(args.Id);
        }

        private void CheckDevice(string deviceId)
        {
            var deviceSelector = GattDeviceService.GetDeviceSelectorFromUuid(GattServiceUuids.HeartRate);
            lock (devicesLock)
            {
                // Only a fully successful earlier read skips the device; after a failed or partial
                // read, the next Added or Updated event reads it again.
                if (DiscoveredDevices.Any(i => i.Id == deviceId && i.GattCommunicationStatus == SHGattCommunicationStatus.Success))
                    return;
            }

            // Blocks the callback thread for the whole connect and GATT read.
            var device = ReadDeviceSignature(deviceId);

            if (device != null)
            {
                var discriminatingService = CheckServices(device);
                if(discriminatingService != null)
                {
                    device.DiscriminatingServiceUUId = discriminatingService.Uuid;
                    AddDevice(device, KnownDevices);
                    // Raised every time the check passes, including retries where AddDevice
                    // already holds the Id.
                    DeviceAdded?.Invoke(this, device);
                }
                // Added even when CheckServices returned null, so the scanned list holds every
                // device that answered, with its failure status if any.
                AddDevice(device, DiscoveredDevices);
                DeviceScanned?.Invoke(this, device);

            }    
        }

        /// <summary>
        /// Gets the device after its services are read; returns the service that identifies the
        /// wanted kind of device, or null to reject it.
        /// </summary>
        protected abstract BTGattService CheckServices(BTDevice device);

        public bool UseHardScan { get; set; }

        private BTDevice ReadDeviceSignature(string deviceId)
        {
            // Returns null when no device exists for the Id; the WinRT objects are disposed here,
            // and only copied values are kept.
            using (var device = BluetoothLEDevice.FromIdAsync(deviceId).GetAwaiter().GetResult())
            {
                if (device == null)
                {
                    return null;
                }

                // A retried device reuses its earlier entry; its service list is emptied and read
                // again into the same list.
                BTDevice lightDevice;
                lock (devicesLock) lightDevice = DiscoveredDevices.FirstOrDefault(i => i.Id == deviceId);
                lightDevice = lightDevice ?? new BTDevice
                {
                    Name = device.Name,
                    Id = device.DeviceId,
                    BluetoothAdress = device.BluetoothAddress
                };

                // Emptied before refilling, so a retry does not add each service a second time.
                lightDevice.Services.Clear();

                var cacheMode = UseHardScan ? BluetoothCacheMode.Uncached : BluetoothCacheMode.Cached;
                var result = device.GetGattServicesAsync(cacheMode).GetAwaiter().GetResult();
                // The cast keeps the numeric value, so the SH enums must keep the WinRT numbers.
                lightDevice.GattCommunicationStatus = (SHGattCommunicationStatus)result.Status;
                if (result.Status == GattCommunicationStatus.Success)
                {
                    foreach (var service in result.Services)
                    {
                        using (service)
                        {
                            var btGattService = new BTGattService
                            {
                                Uuid = service.Uuid
                            };
                            lightDevice.Services.Add(btGattService);
                            // A failed read leaves this service without characteristics and
                            // overwrites the device status, which triggers a retry later; the
                            // remaining services are still read.
                            GattCharacteristicsResult characteristicResult = service.GetCharacteristicsAsync(cacheMode).GetAwaiter().GetResult();
                            if (characteristicResult.Status == GattCommunicationStatus.Success)
                            {
                                foreach (GattCharacteristic characteristic in characteristicResult.Characteristics)
                                {
                                    var properties = characteristic.CharacteristicProperties;

                                    var btGattCharacteristic = new BTGattCharacteristic
                                    {
                                        Uuid = characteristic.Uuid,
                                        Properties = (SHGattCharacteristicProperties)properties,
                                        UserDescription = characteristic.UserDescription,
                                        ProtectionLevel = (SHGattProtectionLevel)characteristic.ProtectionLevel
                                    };
                                    btGattService.GattCharacteristics.Add(btGattCharacteristic);
                                }
                            }
                            else
                                lightDevice.GattCommunicationStatus = (SHGattCommunicationStatus)characteristicResult.Status;
                        }
                    }
                }
                else
                    lightDevice.GattCommunicationStatus = (SHGattCommunicationStatus)result.Status;
                return lightDevice;
            }
            
        }

        /// <summary>
        /// Keeps one entry per Id in target; the first entry stays.
        /// </summary>
        private void AddDevice(BTDevice lightDevice, List<BTDevice> target)
        {
            lock (devicesLock)
            {
                if (!target.Any(i => i.Id == lightDevice.Id))
                {
                    target.Add(lightDevice);
                }
            }
        }

        public void Dispose()
        {
            // Must be set before Stop, because Stop raises Stopped and the handler would otherwise
            // restart the watcher.
            exiting = true;
            deviceWatcher.Stop();
        }
    }
}
