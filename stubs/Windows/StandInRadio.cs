// Stand-in only (no Windows Runtime type): the Bluetooth LE devices in range of the stand-in radio. The
// radio is hardware and is not rebuilt; nothing is in range unless a test adds a device here. The
// watchers and BluetoothLEDevice lookups of this stand-in see exactly these devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Windows.Devices.Bluetooth
{
    public static class StandInRadio
    {
        private static readonly List<StandInDevice> inRange = new List<StandInDevice>();

        internal static event Action<StandInDevice> Advertised;

        internal static List<StandInDevice> InRange
        {
            get { lock (inRange) return inRange.ToList(); }
        }

        /// <summary>
        /// Brings a device into range; running watchers see it advertise.
        /// </summary>
        public static void Advertise(StandInDevice device)
        {
            lock (inRange)
            {
                if (!inRange.Contains(device))
                    inRange.Add(device);
            }
            Advertised?.Invoke(device);
        }

        public static void Remove(StandInDevice device)
        {
            lock (inRange)
                inRange.Remove(device);
        }

        /// <summary>
        /// Watcher events come on a thread of their own, off the caller's, as the platform raises them.
        /// </summary>
        internal static void Dispatch(Action raise)
        {
            Task.Factory.StartNew(raise, TaskCreationOptions.LongRunning);
        }

        internal static bool IsInRange(StandInDevice device)
        {
            lock (inRange)
                return inRange.Contains(device);
        }
    }

    public class StandInDevice
    {
        public StandInDevice(string name, ulong bluetoothAddress, params StandInService[] services)
        {
            Name = name;
            BluetoothAddress = bluetoothAddress;
            Id = "BluetoothLE#BluetoothLE00:00:00:00:00:00-" + bluetoothAddress.ToString("x12");
            Services = services.ToList();
        }

        public string Name { get; }

        public string Id { get; }

        public ulong BluetoothAddress { get; }

        public List<StandInService> Services { get; }
    }

    public class StandInService
    {
        public StandInService(Guid uuid, params StandInCharacteristic[] characteristics)
        {
            Uuid = uuid;
            Characteristics = characteristics.ToList();
        }

        public Guid Uuid { get; }

        public List<StandInCharacteristic> Characteristics { get; }
    }

    /// <summary>
    /// Keeps the values written to it and sends the notifications a test gives it to every subscriber
    /// that enabled them.
    /// </summary>
    public class StandInCharacteristic
    {
        private readonly List<byte[]> written = new List<byte[]>();

        public StandInCharacteristic(Guid uuid, GattCharacteristicProperties properties, string userDescription = "", GattProtectionLevel protectionLevel = GattProtectionLevel.Plain)
        {
            Uuid = uuid;
            Properties = properties;
            UserDescription = userDescription;
            ProtectionLevel = protectionLevel;
        }

        public Guid Uuid { get; }

        public GattCharacteristicProperties Properties { get; }

        public string UserDescription { get; }

        public GattProtectionLevel ProtectionLevel { get; }

        public GattClientCharacteristicConfigurationDescriptorValue Configuration { get; internal set; }

        internal event Action<byte[]> Notified;

        public List<byte[]> Written
        {
            get { lock (written) return written.ToList(); }
        }

        internal void Write(byte[] value)
        {
            lock (written)
                written.Add(value);
        }

        /// <summary>
        /// Sends a value; only subscribers reach it, and only once notifications are enabled.
        /// </summary>
        public void Notify(byte[] value)
        {
            if (Configuration == GattClientCharacteristicConfigurationDescriptorValue.Notify)
                Notified?.Invoke(value);
        }
    }
}
