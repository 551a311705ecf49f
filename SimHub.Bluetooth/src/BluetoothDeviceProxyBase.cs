using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Bluetooth.Advertisement;
using System.Windows.Media;

namespace SimHub.Bluetooth
{
    /// <summary>
    /// Wraps one Bluetooth LE device by address: connects on construction, reconnects from
    /// advertisements, and tracks the GATT services and characteristics of its last lookup so
    /// ResetDevice can release them.
    /// </summary>
    public class BluetoothDeviceProxyBase : IDisposable
    {
        /// <summary>
        /// Connects before scanning starts, so the advertisement handler sees the device already
        /// set when the first attempt succeeded.
        /// </summary>
        public BluetoothDeviceProxyBase(ulong address, Color exitColor)
        {
            Address = address;
            ExitColor = exitColor;
            ConnectToDevice();
            StartScanning();
        }

        private BluetoothLEDevice bluetoothLEDevice = null;
        private BluetoothLEAdvertisementWatcher watcher;
        private readonly object deviceLock = new object();

        // Can have many services and characteristics
        private HashSet<GattDeviceService> usedServices=new HashSet<GattDeviceService>(); 
        private HashSet<GattCharacteristic> usedCharacteristics=new HashSet<GattCharacteristic>();

        public ulong Address { get; }
        public Color ExitColor { get; set; }
        public bool Connected { get { return bluetoothLEDevice != null && bluetoothLEDevice.ConnectionStatus==Windows.Devices.Bluetooth.BluetoothConnectionStatus.Connected; } }

        /// <summary>
        /// Order matters: the device is released before the watcher stops, and ResetDevice then
        /// clears the tracked services; watcher is assumed set, which the constructor always does.
        /// </summary>
        virtual public void Dispose()
        {
            bluetoothLEDevice?.Dispose();

            watcher.Stop();

            ResetDevice();
        }

        public void StartScanning()
        {
            //start discovery to be sure to have a recent advertisement in the device cache
            watcher = new BluetoothLEAdvertisementWatcher();
            watcher.ScanningMode = BluetoothLEScanningMode.Active;

            //device advertised
            watcher.Received += OnAdvertisementReceived;

            watcher.Start();
        }

        // Based upon: https://social.msdn.microsoft.com/Forums/windowsapps/en-US/ad99f044-3fe0-407c-8081-fee875f5cb1a/marking-a-device-as-trusted?forum=wdk
        internal ServiceCharacteristicTuple GetCharacteristic(string serviceuuid, string characteristicuuid)
        {
            return GetCharacteristic(Guid.Parse(serviceuuid), Guid.Parse(characteristicuuid));
        }
        /// <summary>
        /// An empty service id searches every service for the characteristic.
        /// </summary>
        internal ServiceCharacteristicTuple GetCharacteristic(Guid characteristicuuid)
        {
            return GetCharacteristic(Guid.Empty, characteristicuuid);
        }
        /// <summary>
        /// Returns null when there is no device, the service query fails or no match is found.
        /// Every service visited is recorded in usedServices, even non-matching ones, so
        /// ResetDevice disposes them all; each query returns new ones, so the previous lookup's
        /// are disposed first.
        /// </summary>
        internal ServiceCharacteristicTuple GetCharacteristic(Guid serviceuuid, Guid characteristicuuid)
        {
            lock (deviceLock)
            {
            if (bluetoothLEDevice == null)
                return null;

            foreach (var service in usedServices)
                service.Dispose();
            usedServices.Clear();
            usedCharacteristics.Clear();

            // Blocks the calling thread until the GATT query completes.
            var result = bluetoothLEDevice.GetGattServicesAsync().GetAwaiter().GetResult();
            if (result.Status == GattCommunicationStatus.Success)
            {
                foreach (var service in result.Services)
                {
                    usedServices.Add(service);
                    //        note: this call is cached, but it's the only option for this as it comes with a status.
                    //        if we don't want a status check we could instead access the cached status object in the instance.
                    if (service.Uuid == serviceuuid || serviceuuid==Guid.Empty)
                    {
                        var characteristicResult = service.GetCharacteristicsAsync().GetAwaiter().GetResult();
                        if (characteristicResult.Status == GattCommunicationStatus.Success)
                        {
                            foreach (var characteristic in characteristicResult.Characteristics)
                            {
                                usedCharacteristics.Add(characteristic);
                                if (characteristic.Uuid == characteristicuuid)
                                {
                                    return new ServiceCharacteristicTuple() { Service = service, Characteristic = characteristic };
                                }
                            }
                        }
                    }
                }
            }
            return null;
            }
        }

        /// <summary>
        /// Disposes the device and every recorded service and its session, then empties both sets;
        /// characteristics are only dropped, not disposed. Safe to call repeatedly, since null
        /// device and empty sets are tolerated.
        /// </summary>
        protected virtual void ResetDevice()
        {
            lock (deviceLock)
            {
                bluetoothLEDevice?.Dispose();
                bluetoothLEDevice = null;
                foreach (var service in usedServices.ToList())
                {
                    service.Dispose();
                    service.Session?.Dispose();
                    usedServices.Remove(service);
                };
                foreach(var list in usedCharacteristics.ToList())
                {
                    usedCharacteristics.Remove(list);
                }
            }
        }

        /// <summary>
        /// Keeps the device only if it is connected and exposes at least one characteristic after
        /// an uncached query; otherwise it is disposed and bluetoothLEDevice stays as it was.
        /// </summary>
        private void ConnectToDevice()
        {
            BluetoothLEDevice device = BluetoothLEDevice.FromBluetoothAddressAsync(Address).GetAwaiter().GetResult();

            //doing this after causes an error in FromBluetoothAddressAsync() ?!
            Object characteristic = null;
            if (device != null)
            {
                // Uncached reads force real GATT traffic, which also brings the link up before
                // ConnectionStatus is checked below.
                var result = device.GetGattServicesAsync(BluetoothCacheMode.Uncached).GetAwaiter().GetResult();
                if (result.Status == GattCommunicationStatus.Success)
                {
                    foreach (GattDeviceService service in result.Services)
                    {
                        var characteristicResult = service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached).GetAwaiter().GetResult();
                        if (characteristicResult.Status == GattCommunicationStatus.Success)
                        {
                            foreach (GattCharacteristic list in characteristicResult.Characteristics)
                            {
                                characteristic = list;
                            }
                        }
                    }
                }
            }

            if (device != null && device.ConnectionStatus == Windows.Devices.Bluetooth.BluetoothConnectionStatus.Connected && characteristic!=null)
            {
                this.bluetoothLEDevice = device;
                OnDeviceConnected(device);
            }
            else
                device?.Dispose();
        }

        /// <summary>
        /// Hook for subclasses, called only after a successful connection.
        /// </summary>
        public virtual void OnDeviceConnected(BluetoothLEDevice bluetoothLEDevice) { }

        /// <summary>
        /// Reconnects only when there is no device or it reports Disconnected, and only for
        /// advertisements from this address.
        /// </summary>
        private void OnAdvertisementReceived(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            lock (deviceLock)
            {
                if (bluetoothLEDevice==null || bluetoothLEDevice.ConnectionStatus == Windows.Devices.Bluetooth.BluetoothConnectionStatus.Disconnected)
                {
                    if (args.BluetoothAddress == Address)
                    {
                        ConnectToDevice();
                    }
                }
            }
        }

    }

}
