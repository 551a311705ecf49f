// Stand-in for Windows.Devices.Bluetooth.GenericAttributeProfile (GATT services and characteristics); only
// what SimHub.Bluetooth calls. Services and characteristics are those of a StandInRadio device.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1,
        ProtocolError = 2,
        AccessDenied = 3
    }

    [Flags]
    public enum GattCharacteristicProperties : uint
    {
        None = 0,
        Broadcast = 0x1,
        Read = 0x2,
        WriteWithoutResponse = 0x4,
        Write = 0x8,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80,
        ReliableWrites = 0x100,
        WritableAuxiliaries = 0x200
    }

    public enum GattProtectionLevel
    {
        Plain = 0,
        AuthenticationRequired = 1,
        EncryptionRequired = 2,
        EncryptionAndAuthenticationRequired = 3
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None = 0,
        Notify = 1,
        Indicate = 2
    }

    /// <summary>
    /// The assigned numbers of the Bluetooth SIG (16-bit values on the base UUID).
    /// </summary>
    public static class GattServiceUuids
    {
        public static Guid HeartRate { get; } = new Guid("0000180d-0000-1000-8000-00805f9b34fb");
    }

    public static class GattCharacteristicUuids
    {
        public static Guid HeartRateMeasurement { get; } = new Guid("00002a37-0000-1000-8000-00805f9b34fb");
    }

    public class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public sealed class GattSession : IDisposable
    {
        public void Dispose() { }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private readonly BluetoothLEDevice device;
        private readonly StandInService service;
        private bool disposed;

        internal GattDeviceService(BluetoothLEDevice device, StandInService service)
        {
            this.device = device;
            this.service = service;
        }

        public Guid Uuid => service.Uuid;

        public GattSession Session { get; } = new GattSession();

        internal bool Reachable => !disposed && device.Reachable;

        public static string GetDeviceSelectorFromUuid(Guid serviceUuid)
        {
            return "System.Devices.InterfaceClassGuid:=\"{6e3bb679-4372-40c8-9eaa-4509df260cd8}\" AND System.DeviceInterface.Bluetooth.ServiceGuid:=\"{" + serviceUuid + "}\"";
        }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync()
        {
            return GetCharacteristicsAsync(BluetoothCacheMode.Cached);
        }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync(BluetoothCacheMode cacheMode)
        {
            return Characteristics(i => true);
        }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid)
        {
            return Characteristics(i => i.Uuid == characteristicUuid);
        }

        private IAsyncOperation<GattCharacteristicsResult> Characteristics(Func<StandInCharacteristic, bool> filter)
        {
            return new AsyncOperation<GattCharacteristicsResult>(() => Reachable
                ? new GattCharacteristicsResult(GattCommunicationStatus.Success, service.Characteristics.Where(filter).Select(i => new GattCharacteristic(this, i)).ToList())
                : new GattCharacteristicsResult(GattCommunicationStatus.Unreachable, new List<GattCharacteristic>()));
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer characteristicValue)
        {
            CharacteristicValue = characteristicValue;
        }

        public IBuffer CharacteristicValue { get; }
    }

    public sealed class GattCharacteristic
    {
        private readonly GattDeviceService service;
        private readonly StandInCharacteristic characteristic;
        private TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> valueChanged;

        internal GattCharacteristic(GattDeviceService service, StandInCharacteristic characteristic)
        {
            this.service = service;
            this.characteristic = characteristic;
        }

        public Guid Uuid => characteristic.Uuid;

        public GattCharacteristicProperties CharacteristicProperties => characteristic.Properties;

        public string UserDescription => characteristic.UserDescription;

        public GattProtectionLevel ProtectionLevel => characteristic.ProtectionLevel;

        /// <summary>
        /// Values notified while the service is open reach the handlers.
        /// </summary>
        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged
        {
            add
            {
                if (valueChanged == null)
                    characteristic.Notified += OnNotified;
                valueChanged += value;
            }
            remove
            {
                valueChanged -= value;
                if (valueChanged == null)
                    characteristic.Notified -= OnNotified;
            }
        }

        private void OnNotified(byte[] value)
        {
            if (service.Reachable)
                valueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer(value)));
        }

        /// <summary>
        /// Notify or Indicate need the matching property; ProtocolError otherwise.
        /// </summary>
        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            return new AsyncOperation<GattCommunicationStatus>(() =>
            {
                if (!service.Reachable)
                    return GattCommunicationStatus.Unreachable;
                if ((clientCharacteristicConfigurationDescriptorValue == GattClientCharacteristicConfigurationDescriptorValue.Notify && !characteristic.Properties.HasFlag(GattCharacteristicProperties.Notify))
                    || (clientCharacteristicConfigurationDescriptorValue == GattClientCharacteristicConfigurationDescriptorValue.Indicate && !characteristic.Properties.HasFlag(GattCharacteristicProperties.Indicate)))
                    return GattCommunicationStatus.ProtocolError;
                characteristic.Configuration = clientCharacteristicConfigurationDescriptorValue;
                return GattCommunicationStatus.Success;
            });
        }

        /// <summary>
        /// Needs Write or WriteWithoutResponse; ProtocolError otherwise.
        /// </summary>
        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            return new AsyncOperation<GattCommunicationStatus>(() =>
            {
                if (!service.Reachable)
                    return GattCommunicationStatus.Unreachable;
                if ((characteristic.Properties & (GattCharacteristicProperties.Write | GattCharacteristicProperties.WriteWithoutResponse)) == 0)
                    return GattCommunicationStatus.ProtocolError;
                // Only a ByteBuffer is accepted here, and any other IBuffer throws
                // InvalidCastException, while Windows takes any IBuffer.
                characteristic.Write(((ByteBuffer)value).Bytes);
                return GattCommunicationStatus.Success;
            });
        }
    }
}
