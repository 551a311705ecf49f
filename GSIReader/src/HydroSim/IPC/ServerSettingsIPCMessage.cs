using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// The server's settings and rules; the reader blanks the passwords before publishing.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct ServerSettingsIPCMessage
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string password;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string adminPassword;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string refereePassword;

        public RulesIPC rules;
    }
}
