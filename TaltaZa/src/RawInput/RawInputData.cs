/*
 * Sequential structs pairing a raw input header with a keyboard or mouse payload, so one block of
 * raw input can be marshaled in one step.
 */
using System.Runtime.InteropServices;

namespace TaltaZa.RawInput
{
    #region raw data

    [StructLayout(LayoutKind.Sequential)]
    public struct RawInputDataKeyboard
    {
        public RawInputHeader header;    // offset: 0, size: 24
        public RawKeyboard data;    // offset: 24
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RawInputDataMouse
    {
        public RawInputHeader header;    // offset: 0, size: 24
        public RawMouse data;    // offset: 24
    }
    #endregion
}
