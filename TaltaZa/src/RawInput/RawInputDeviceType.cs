/*
 * Sequential structs matching the native per-kind device info for HID, keyboard and mouse devices;
 * field order and widths must follow the native layout, or marshaled values land in the wrong
 * fields.
 */
using System;
using System.Runtime.InteropServices;

namespace TaltaZa.RawInput
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RawInputHidInfo
    {
        public int dwVendorId;
        public int dwProductId;
        public int dwVersionNumber;

        // Top level collection UsagePage and Usage
        public UInt16 usUsagePage;
        public UInt16 usUsage;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RawInputKeyboardInfo
    {
        public int dwType;
        public int dwSubType;
        public int dwKeyboardMode;
        public int dwNumberOfFunctionKeys;
        public int dwNumberOfIndicators;
        public int dwNumberOfKeysTotal;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RawInputMouseInfo
    {
        public int dwId;
        public int dwNumberOfButtons;
        public int dwSampleRate;
        /// <summary>
        /// Marshals as a 4-byte Win32 BOOL so the struct size matches the native one.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool fHasHorizontalWheel;
    }
}
