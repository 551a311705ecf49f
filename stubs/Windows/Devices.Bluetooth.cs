// Stand-in for Windows.Devices.Bluetooth and Windows.Devices.Bluetooth.Advertisement (Bluetooth LE devices
// and advertisement watching); only what SimHub.Bluetooth calls. Devices are those of StandInRadio.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
        Connected = 1
    }

    public enum BluetoothCacheMode
    {
        Cached = 0,
        Uncached = 1
    }

    /// <summary>
    /// One opened device; connected while it is in range and not disposed.
    /// </summary>
    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly StandInDevice device;
        private bool disposed;

        private BluetoothLEDevice(StandInDevice device)
        {
            this.device = device;
        }

        public string Name => device.Name;

        public string DeviceId => device.Id;

        public ulong BluetoothAddress => device.BluetoothAddress;

        public BluetoothConnectionStatus ConnectionStatus =>
            !disposed && StandInRadio.IsInRange(device) ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected;

        internal bool Reachable => ConnectionStatus == BluetoothConnectionStatus.Connected;

        /// <summary>
        /// The device with that id, or null when none is in range.
        /// </summary>
        public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            // Only devices in range are found here, while Windows can also return a known device
            // that is out of range and report it as Disconnected.
            return new AsyncOperation<BluetoothLEDevice>(() => Open(StandInRadio.InRange.FirstOrDefault(i => i.Id == deviceId)));
        }

        public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            return new AsyncOperation<BluetoothLEDevice>(() => Open(StandInRadio.InRange.FirstOrDefault(i => i.BluetoothAddress == bluetoothAddress)));
        }

        private static BluetoothLEDevice Open(StandInDevice device) => device == null ? null : new BluetoothLEDevice(device);

        public static string GetDeviceSelectorFromPairingState(bool pairingState)
        {
            return "System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\" AND System.Devices.Aep.IsPaired:=" + (pairingState ? "System.StructuredQueryType.Boolean#True" : "System.StructuredQueryType.Boolean#False");
        }

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync()
        {
            return GetGattServicesAsync(BluetoothCacheMode.Cached);
        }

        /// <summary>
        /// A fresh service object for each of the device's services; Unreachable once out of range.
        /// </summary>
        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode)
        {
            return new AsyncOperation<GattDeviceServicesResult>(() => Reachable
                ? new GattDeviceServicesResult(GattCommunicationStatus.Success, device.Services.Select(i => new GattDeviceService(this, i)).ToList())
                : new GattDeviceServicesResult(GattCommunicationStatus.Unreachable, new List<GattDeviceService>()));
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode
    {
        Active = 1
    }

    public class BluetoothLEAdvertisementReceivedEventArgs
    {
        internal BluetoothLEAdvertisementReceivedEventArgs(ulong bluetoothAddress)
        {
            BluetoothAddress = bluetoothAddress;
        }

        public ulong BluetoothAddress { get; }
    }

    public class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
    }

    /// <summary>
    /// Once started, reports each advertisement of a device in range, starting with every device
    /// already in range; events come on a thread-pool thread.
    /// </summary>
    public class BluetoothLEAdvertisementWatcher
    {
        private bool started;

        /// <summary>
        /// The mode is ignored here. On Windows it defaults to Passive, value 0, which this enum
        /// does not name.
        /// </summary>
        public BluetoothLEScanningMode ScanningMode { get; set; }

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs> Stopped;

        public void Start()
        {
            if (started)
                return;
            started = true;
            StandInRadio.Advertised += OnAdvertised;
            StandInRadio.Dispatch(() =>
            {
                foreach (var device in StandInRadio.InRange)
                    OnAdvertised(device);
            });
        }

        public void Stop()
        {
            StandInRadio.Advertised -= OnAdvertised;
            if (!started)
                return;
            started = false;
            StandInRadio.Dispatch(() => Stopped?.Invoke(this, new BluetoothLEAdvertisementWatcherStoppedEventArgs()));
        }

        private void OnAdvertised(StandInDevice device)
        {
            StandInRadio.Dispatch(() =>
            {
                if (started)
                    Received?.Invoke(this, new BluetoothLEAdvertisementReceivedEventArgs(device.BluetoothAddress));
            });
        }
    }
}
