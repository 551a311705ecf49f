using System.Runtime.InteropServices;

namespace NR2003Reader
{
    /// <summary>
    /// Pack = 1 with one int gives a four-byte struct. Any added field shifts what follows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SessionInfo
    {
        public int sessionFlag;                             // eSessionFlag
    }
}
