using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using TaltaZa.DeviceInformations;

namespace USBLib
{
    /// <summary>
    /// Walks the USB tree (host controllers, their root hubs and every hub below) through the hub
    /// IOCTLs and reports each connected device with its device descriptor and serial number.
    /// </summary>
    public class USB
    {
        private const uint IOCTL_USB_GET_ROOT_HUB_NAME = 0x220408;
        private const uint IOCTL_USB_GET_NODE_INFORMATION = 0x220408;
        private const uint IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION = 0x220410;
        private const uint IOCTL_USB_GET_NODE_CONNECTION_NAME = 0x220414;
        private const uint IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME = 0x220420;
        private const uint IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX = 0x220448;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_WRITE = 0x2;
        private const uint OPEN_EXISTING = 3;
        private const int DeviceConnected = 1;
        private const int BufferSize = 2048;

        /// <summary>
        /// The fields read from the standard 18-byte USB device descriptor; the last byte, the
        /// number of configurations, is 0 when no descriptor could be read.
        /// </summary>
        public class USBDescriptor
        {
            public ushort bcdDevice;
            public byte iSerialNumber;
            public byte bNumDescriptors;

            internal static USBDescriptor Read(byte[] buffer, int offset)
            {
                return new USBDescriptor
                {
                    bcdDevice = BitConverter.ToUInt16(buffer, offset + 12),
                    iSerialNumber = buffer[offset + 16],
                    bNumDescriptors = buffer[offset + 17],
                };
            }
        }

        /// <summary>
        /// A device plugged in a hub port.
        /// </summary>
        public class USBDevice
        {
            public string InstanceID { get; internal set; }
            public string SerialNumber { get; internal set; }
            public USBDescriptor DeviceDescriptor { get; internal set; }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, byte[] inBuffer, int inBufferSize, byte[] outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

        /// <summary>
        /// Every device now connected to a USB port; empty when the tree cannot be read.
        /// </summary>
        public static List<USBDevice> GetConnectedDevices()
        {
            var result = new List<USBDevice>();
            // Built once before the walk; every port's driver key is looked up in this map.
            var instanceIdsByDriverKey = GetInstanceIdsByDriverKey();
            foreach (var controller in SetupDiWrapper.SetupDiEnumerator.FindControllers())
            {
                using (var handle = Open(controller.DevicePath))
                {
                    // Controllers that cannot be opened are skipped, not reported as errors.
                    if (handle == null)
                    {
                        continue;
                    }
                    // The root hub name has no port number: a ULONG length, then the name at
                    // offset 4.
                    var rootHub = GetName(handle, IOCTL_USB_GET_ROOT_HUB_NAME, 0, 4);
                    if (rootHub != null)
                    {
                        ListHubDevices(rootHub, instanceIdsByDriverKey, result, 0);
                    }
                }
            }
            return result;
        }

        private static void ListHubDevices(string hubName, Dictionary<string, string> instanceIdsByDriverKey, List<USBDevice> result, int depth)
        {
            // USB allows five tiers of hubs below the root hub.
            if (depth > 6)
            {
                return;
            }
            // Hub names come back without the device namespace prefix, so it is added before
            // opening.
            using (var hub = Open(@"\\.\" + hubName))
            {
                if (hub == null)
                {
                    return;
                }
                var nodeInfo = new byte[BufferSize];
                if (!DeviceIoControl(hub, IOCTL_USB_GET_NODE_INFORMATION, nodeInfo, nodeInfo.Length, nodeInfo, nodeInfo.Length, out _, IntPtr.Zero))
                {
                    return;
                }
                // NodeType (4 bytes), then the hub descriptor: length, type, number of ports.
                int portCount = nodeInfo[6];
                // Hub ports are numbered from 1.
                for (int port = 1; port <= portCount; port++)
                {
                    var connection = new byte[BufferSize];
                    // The port number goes in the first ULONG of the request, and the reply comes
                    // back in the same buffer.
                    BitConverter.GetBytes(port).CopyTo(connection, 0);
                    if (!DeviceIoControl(hub, IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX, connection, connection.Length, connection, connection.Length, out _, IntPtr.Zero))
                    {
                        continue;
                    }
                    // ConnectionIndex(4) DeviceDescriptor(18) CurrentConfigurationValue Speed
                    // DeviceIsHub DeviceAddress(2) NumberOfOpenPipes(4) ConnectionStatus(4).
                    if (BitConverter.ToInt32(connection, 31) != DeviceConnected)
                    {
                        continue;
                    }
                    var descriptor = USBDescriptor.Read(connection, 4);
                    // Byte 24 is DeviceIsHub in the layout above.
                    bool isHub = connection[24] != 0;
                    // Per-port names follow the port number and a length, so they start at offset
                    // 8.
                    var driverKey = GetName(hub, IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME, port, 8);
                    var device = new USBDevice
                    {
                        DeviceDescriptor = descriptor,
                        InstanceID = driverKey != null && instanceIdsByDriverKey.TryGetValue(driverKey, out var id) ? id : null,
                        SerialNumber = descriptor.iSerialNumber > 0 ? GetStringDescriptor(hub, port, descriptor.iSerialNumber) : null,
                    };
                    // Added even when no instance id was found; a hub is listed before the devices
                    // below it, depth first.
                    result.Add(device);
                    if (isHub)
                    {
                        var childHub = GetName(hub, IOCTL_USB_GET_NODE_CONNECTION_NAME, port, 8);
                        if (childHub != null)
                        {
                            ListHubDevices(childHub, instanceIdsByDriverKey, result, depth + 1);
                        }
                    }
                }
            }
        }

        private static SafeFileHandle Open(string path)
        {
            // The hub IOCTLs are sent on a write handle; share mode lets other users keep the
            // device open.
            var handle = CreateFile(path, GENERIC_WRITE, FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            if (handle.IsInvalid)
            {
                // Invalid handles are disposed here, so callers only have to test for null.
                handle.Dispose();
                return null;
            }
            return handle;
        }

        /// <summary>
        /// Reads a name returned by an IOCTL as a ULONG length followed by a UTF-16 string at
        /// nameOffset; for per-port requests the port number is passed in the first ULONG.
        /// </summary>
        private static string GetName(SafeFileHandle handle, uint ioctl, int port, int nameOffset)
        {
            var buffer = new byte[BufferSize];
            BitConverter.GetBytes(port).CopyTo(buffer, 0);
            if (!DeviceIoControl(handle, ioctl, buffer, buffer.Length, buffer, buffer.Length, out int returned, IntPtr.Zero) || returned <= nameOffset)
            {
                return null;
            }
            // The length is taken from bytes returned, so trailing NULs are trimmed; an empty name
            // gives null.
            var name = Encoding.Unicode.GetString(buffer, nameOffset, returned - nameOffset).TrimEnd('\0');
            return name.Length > 0 ? name : null;
        }

        private static string GetStringDescriptor(SafeFileHandle hub, int port, byte index)
        {
            // Header is the ULONG port number plus the 8-byte setup packet that precedes the
            // descriptor.
            const int headerSize = 12;
            const byte USB_STRING_DESCRIPTOR_TYPE = 3;
            // 255 is the most a string descriptor can hold, since its bLength is one byte.
            var buffer = new byte[headerSize + 255];
            BitConverter.GetBytes(port).CopyTo(buffer, 0);
            // Setup packet: bmRequest, bRequest (GET_DESCRIPTOR), wValue (type and index),
            // wIndex (language, US English), wLength.
            buffer[4] = 0x80;
            buffer[5] = 0x06;
            // wValue puts the descriptor type in the high byte and the index in the low byte, e.g.
            // index 3 gives 0x0303.
            BitConverter.GetBytes((ushort)((USB_STRING_DESCRIPTOR_TYPE << 8) | index)).CopyTo(buffer, 6);
            BitConverter.GetBytes((ushort)0x0409).CopyTo(buffer, 8);
            BitConverter.GetBytes((ushort)255).CopyTo(buffer, 10);
            if (!DeviceIoControl(hub, IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION, buffer, buffer.Length, buffer, buffer.Length, out int returned, IntPtr.Zero) || returned < headerSize + 2)
            {
                return null;
            }
            // A string descriptor is bLength, bDescriptorType, then UTF-16 text; bLength is capped
            // by what was actually returned.
            int length = Math.Min(buffer[headerSize], returned - headerSize);
            if (length <= 2 || buffer[headerSize + 1] != USB_STRING_DESCRIPTOR_TYPE)
            {
                return null;
            }
            return Encoding.Unicode.GetString(buffer, headerSize + 2, length - 2).TrimEnd('\0');
        }

        /// <summary>
        /// Maps each present device's driver key (what the hub reports for a port) to its
        /// instance id.
        /// </summary>
        private static Dictionary<string, string> GetInstanceIdsByDriverKey()
        {
            // Driver keys are compared without case; when two devices give the same key the later
            // one wins.
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            IntPtr set = SetupDiWrapper.PInvoke.SetupDiGetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, SetupDiWrapper.DIGCF.DIGCF_PRESENT | SetupDiWrapper.DIGCF.DIGCF_ALLCLASSES);
            if (set == IntPtr.Zero)
            {
                return map;
            }
            try
            {
                uint i = 0;
                SetupDiWrapper.SP_DEVINFO_DATA devInfo;
                while ((devInfo = SetupDiWrapper.PInvoke.SetupDiEnumDeviceInfo(set, i++)) != null)
                {
                    if (SetupDiWrapper.PInvoke.SetupDiGetDeviceRegistryProperty(set, devInfo, SetupDiWrapper.SPDRP.SPDRP_DRIVER) is string driverKey)
                    {
                        map[driverKey] = SetupDiWrapper.PInvoke.SetupDiGetDeviceInstanceId(set, devInfo);
                    }
                }
            }
            finally
            {
                // The device info list is freed even if enumeration throws.
                SetupDiWrapper.PInvoke.SetupDiDestroyDeviceInfoList(set);
            }
            return map;
        }
    }
}
