/*
 * Packed record for one connected client: a 16-byte id, connection number, fixed-width name and
 * one-byte client type, 149 bytes in all.
 */
using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SpectatorIPC
    {
        /// <summary>
        /// Marshalling needs exactly 16 elements here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] id;                                   // UUID
        public int connectionId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string name;
        public byte clientType;                             // ClientType enum: 0=cDriver, 1=cSpectator, 2=cAdministrator
    }
}
