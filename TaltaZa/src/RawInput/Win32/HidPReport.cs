/*
 * Declares file-mapping access flags, a HARDWAREINPUT layout with split 16-bit wParam halves, and
 * the three HID report kinds: input, output and feature.
 */
using System;
using System.Runtime.InteropServices;

namespace TaltaZa.RawInput.Win32
{
    [Flags]
    public enum FileMapAccessType : uint
    {
        Copy = 0x01,
        Write = 0x02,
        Read = 0x04,
        AllAccess = 0x08,
        Execute = 0x20,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HARDWAREINPUT
    {
        public Int32 uMsg;
        public Int16 wParamL;
        public Int16 wParamH;
    }
}

namespace TaltaZa.RawInput
{
    public enum HidPReportType
    {
        Input,
        Output,
        Feature
    }
}
