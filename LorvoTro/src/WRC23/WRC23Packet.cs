/*
 * A generic packed wrapper that places its payload directly after the header.
 */
using System.Runtime.InteropServices;

namespace LorvoTro.WRC23
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.None, Pack = 1)]
    public struct WRC23Packet<T>
    {
        public WRC23Header Header; // 17 bytes (14 used)

        public T Data;
    }
}
