/*
 * Defines the library's own copies of the WinRT GATT status, property and protection enums, plus
 * plain classes for scanned services and characteristics. Scan results can then be held without
 * any WinRT object, except in ServiceCharacteristicTuple.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace SimHub.Bluetooth
{
    /// <summary>
    /// Bits combine with OR; for example, a readable, notifying characteristic has Read | Notify =
    /// 0x12.
    /// </summary>
    [Flags]
    public enum SHGattCharacteristicProperties : uint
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

    /// <summary>
    /// Values are cast directly from WinRT statuses, so they must keep the same numbers.
    /// </summary>
    public enum SHGattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1,
        ProtocolError = 2,
        AccessDenied = 3
    }

    public enum SHGattProtectionLevel
    {
        Plain = 0,
        AuthenticationRequired = 1,
        EncryptionRequired = 2,
        EncryptionAndAuthenticationRequired = 3
    }

    public class BTGattCharacteristic
    {
        public Guid Uuid { get; set; }
        public SHGattCharacteristicProperties Properties { get; set; }
        /// <summary>
        /// For flags this gives comma-separated names, such as "Read, Notify", and "None" for zero.
        /// </summary>
        public string PropertiesDescription => Properties.ToString();
        public string UserDescription { get; set; }
        public SHGattProtectionLevel ProtectionLevel { get; set; }
        public string ProtectionLevelDescription => ProtectionLevel.ToString();
    }

    public class BTGattService
    {
        public Guid Uuid { get; set; }
        public List<BTGattCharacteristic> GattCharacteristics { get; set; } = new List<BTGattCharacteristic>();
    }

    /// <summary>
    /// Pairs a live WinRT service with one of its characteristics, unlike the copied BT* classes.
    /// </summary>
    internal class ServiceCharacteristicTuple
    {
        public GattDeviceService Service { get; internal set; }
        public GattCharacteristic Characteristic { get; internal set; }
    }
}
