/*
 * Describes one argument to native code as a type tag, a one-byte array flag and inline value
 * text.
 */
using System.Runtime.InteropServices;

namespace LanleLio.DRAROVIO
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DrarovioArgument
    {
        public DrarovioArgumentType type;

        [MarshalAs(UnmanagedType.I1)]
        public bool is_array;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string values;
    }

    public enum DrarovioArgumentType
    {
        /// <summary>
        /// Implicit values run 0 to 9, so reordering members changes what native code receives.
        /// </summary>
        kUnknown,
        kInteger,
        kUInteger,
        kLong,
        kULong,
        kFloat,
        kDouble,
        kBoolean,
        kEnum,
        kString
    }
}
