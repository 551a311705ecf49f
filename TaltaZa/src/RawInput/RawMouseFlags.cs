using System;

namespace TaltaZa.RawInput
{
    /// <summary>
    /// raw input flags for mouse
    /// </summary>
    [Flags]
    public enum RawMouseFlags : ushort
    {
        /// <summary>
        /// Zero means relative; HasFlag(MoveRelative) is always true, so test MoveAbsolute instead.
        /// </summary>
        MoveRelative = 0x0,
        MoveAbsolute = 0x1,
        VirtualDesktop = 0x02,
        AttributesChanged = 0x04
    }
}
