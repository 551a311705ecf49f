/*
 * Defines the V3 shared memory structures and their naming: the command slot, the device entry
 * listed in the index block, and helpers that build block names and move ASCII strings in and out
 * of fixed byte buffers. Device entries use one-byte packing and fixed-size element structs, so
 * their layout matches the block the other process writes.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;

namespace SimHub.BitmapDisplay.MMF.V3
{


    public static class FixedAsciiBufferHelper
    {
        /// <summary>
        /// Stops at the first zero byte or at maxLength, so a buffer with no terminator still
        /// yields at most maxLength characters.
        /// </summary>
        public static unsafe string Read(byte* buffer, int maxLength)
        {
            int length = 0;

            while (length < maxLength && buffer[length] != 0)
            {
                length++;
            }

            return Encoding.ASCII.GetString(buffer, length);
        }

        /// <summary>
        /// Every byte is zeroed first, then at most maxLength - 1 characters are copied so the last
        /// byte stays zero; each char keeps only its low 8 bits. With maxLength 64, a 70-character
        /// id keeps its first 63 characters.
        /// </summary>
        public static unsafe void Write(byte* buffer, int maxLength, string? value)
        {
            for (int i = 0; i < maxLength; i++)
            {
                buffer[i] = 0;
            }

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            int copyLength = Math.Min(value.Length, maxLength - 1);
            for (int i = 0; i < copyLength; i++)
            {
                buffer[i] = (byte)value[i];
            }
        }
    }

    public unsafe struct ActionCommand
    {
        public bool RequestActive;
        public Int32 RequestId;
        public Action Action;
        public ActionCommandExpansionElement ActionCommandExpansion;

        public void Reset()
        {
            RequestActive = false;
            Action = Action.Unset;
            RequestId = 0;
        }


        [StructLayout(LayoutKind.Sequential, Size = 32)]
        [UnsafeValueType]
        public struct ActionCommandExpansionElement
        {
            public byte FixedElementField;
        }



    }

    public class MMFDeviceIndexHelper
    {
        public const int MaxDevices = 10;

        internal unsafe delegate void DeviceEntryVisitor(DeviceEntry* device);

        public static string IndexMMFName(string hardwareFamilyId)
        {
            return "SimHubDashIndexV3" + hardwareFamilyId;
        }

        // MMF for the rendered buffer
        public static string GetRenderMMFName(string hardwareFamilyId, int mmfIdentifier1, int mmfIdentifier2)
        {
            // Example: family "ABC" with identifiers 3 and 7 gives "SimHubDashRenderV3ABC_3_7".
            return "SimHubDashRenderV3" + hardwareFamilyId + "_" + mmfIdentifier1 + "_" + mmfIdentifier2;
        }
    }

    /// <summary>
    /// Pack = 1 removes padding, so fields sit back to back: 64 id bytes, two 4-byte identifiers,
    /// 256 info bytes, and so on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct DeviceEntry
    {
        public DeviceIDElement DeviceID;// array[64];
        public Int32 MMFIdentifier1;
        public Int32 MMFIdentifier2;
        public DeviceInfoElement DeviceInfo;//char [256];
        public ExpansionElement Expansion;//char [256];
        public bool Available;
        public Expansion2Element Expansion2;//char [256];

        public string GetMMFName(string hardwareFamilyId)
        {
            return MMFDeviceIndexHelper.GetRenderMMFName(hardwareFamilyId, MMFIdentifier1, MMFIdentifier2);
        }


        public string GetDeviceID()
        {
            // fixed pins the entry and gives the address of the first byte of the 64-byte inline
            // buffer; the Size attribute on the element struct reserves the rest.
            fixed (byte* ptr = &DeviceID.FixedElementField)
            {
                return FixedAsciiBufferHelper.Read(ptr, 64);
            }
        }

        public void SetDeviceID(string? value)
        {
            fixed (byte* ptr = &DeviceID.FixedElementField)
            {
                FixedAsciiBufferHelper.Write(ptr, 64, value);
            }
        }

        public string GetDeviceInfo()
        {
            fixed (byte* ptr = &DeviceInfo.FixedElementField)
            {
                return FixedAsciiBufferHelper.Read(ptr, 256);
            }
        }

        public void SetDeviceInfo(string? value)
        {
            fixed (byte* ptr = &DeviceInfo.FixedElementField)
            {
                FixedAsciiBufferHelper.Write(ptr, 256, value);
            }
        }

        /// <summary>
        /// Size = 64 makes this single-byte field occupy 64 bytes, giving an inline array reached
        /// through its first field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 64)]
        [UnsafeValueType]
        public struct DeviceIDElement
        {
            public byte FixedElementField;

        }

        [StructLayout(LayoutKind.Sequential, Size = 256)]
        [UnsafeValueType]
        public struct DeviceInfoElement
        {
            public byte FixedElementField;

        }

        [StructLayout(LayoutKind.Sequential, Size = 256)]
        [UnsafeValueType]
        public struct Expansion2Element
        {
            public char FixedElementField;

        }

        [StructLayout(LayoutKind.Sequential, Size = 256)]
        [UnsafeValueType]
        public struct ExpansionElement
        {
            public char FixedElementField;

        }

    }

}
