/*
 * Names the shared mappings and describes the fixed-layout device entries in the index mapping.
 * IndexMMFName gives one index name per hardware family. Each DeviceEntry holds ASCII device ID
 * and info text plus two identifiers that GetMMFName turns into that device's render mapping name,
 * and ForEachDevice visits the index's entries by pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace SimHub.BitmapDisplay.MMF.V3
{
    // Static helper class for working with the index
    // Handles managing the array of 10 devices
    public class MMFDeviceIndexHelper
    {
        public const int MaxDevices = 10; // 10 possible devices

        // Check MMF as per hardware family ID
        public static string IndexMMFName(string hardwareFamilyId)
        {
            return "SimHubDashIndexV3" + hardwareFamilyId;
        }

        // Get mmf name by id
        public static string GetRenderMMFName(string hardwareFamilyId, int mmfIdentifier1, int mmfIdentifier2)
        {
            // For family X with identifiers 0 and 1 this returns SimHubDashRenderV3X_0_1.
            return "SimHubDashRenderV3" + hardwareFamilyId + "_" + mmfIdentifier1 + "_" + mmfIdentifier2;
        }

        internal unsafe delegate void DeviceEntryVisitor(DeviceEntry* device);

        internal static unsafe void ForEachDevice(MMFDeviceIndex* device, DeviceEntryVisitor visitor)
        {
            // Takes the address of DeviceEntry0 and steps by whole entries, so it relies on ten
            // entries laid out back to back from there; the literal 10 equals MaxDevices.
            var devices = &device->DeviceEntry0;

            for (int x = 0; x < 10; x++)
            {
                visitor(devices + x);
            }
        }
    }

    /// <summary>
    /// With Pack = 1 the byte offsets are DeviceID 0, MMFIdentifier1 64, MMFIdentifier2 68,
    /// DeviceInfo 72, Expansion 328 (128 two-byte chars), Available 584, Expansion2 585, for 841
    /// bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct DeviceEntry
    {
        public fixed byte DeviceID[64];

        public int MMFIdentifier1;
        public int MMFIdentifier2;

        public fixed byte DeviceInfo[256]; //product manufacturer, etc.. at this time 256 seems enough,

        public fixed char Expansion[128];

        public bool Available; //Whether this device array element is in use

        public fixed char Expansion2[128];


        ////////helper functions to manage fixed size of the "fixed buffer"

        public string GetMMFName(string hardwareFamilyId)
        {
            return MMFDeviceIndexHelper.GetRenderMMFName(hardwareFamilyId, this.MMFIdentifier1, this.MMFIdentifier2);
        }

        public string GetDeviceID()
        {
            fixed (byte* deviceID = DeviceID)
            {
                var output = FixedAsciiBufferHelper.Read(deviceID, 64);
                return output;
            }
        }

        /// <summary>
        /// Zeroes all 64 bytes, then stores at most 63 characters, each cast to one byte, so a zero
        /// terminator always remains and characters above 255 lose their high bits.
        /// </summary>
        public void SetDeviceID(string value)
        {
            fixed (byte* deviceID = DeviceID)
            {      
                FixedAsciiBufferHelper.Write(deviceID, 64, value);
            }
        }

        public string GetDeviceInfo()
        {
            fixed (byte* deviceInfo = DeviceInfo)
            {
                return FixedAsciiBufferHelper.Read(deviceInfo, 256);
            }
        }

        public void SetDeviceInfo(string value)
        {
            fixed (byte* ptr = DeviceInfo)
            {
                
                FixedAsciiBufferHelper.Write(ptr, 256, value);
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ActionCommand
    {
        public bool RequestActive;
        public int RequestId;
        public Action Action;
        public fixed byte ActionCommandExpansion[32];

        /// <summary>
        /// Clears flag, action and ID, leaving the expansion bytes as they were.
        /// </summary>
        public void Reset()
        {
            RequestActive = false;
            Action = Action.Unset;
            RequestId = 0;
        }
    }
}
