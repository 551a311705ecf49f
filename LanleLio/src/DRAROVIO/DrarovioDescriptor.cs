/*
 * Native-layout record pairing a name and a description, each an inline 256-character buffer, with
 * an embedded argument.
 */
using System.Runtime.InteropServices;

namespace LanleLio.DRAROVIO
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DrarovioDescriptor
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string name;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string description;

        public DrarovioArgument arg;
    };
}
