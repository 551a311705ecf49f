/*
 * Carries a command name, a 16-bit value and the raw bytes of one packet as event data; all three
 * stay settable after construction.
 */
using System;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2.Core
{
    public class Smc3PacketEventArgs : EventArgs
    {
        public Smc3PacketEventArgs(string command, ushort value, byte[] rawPacket)
        {
            Command = command;
            Value = value;
            RawPacket = rawPacket;
        }

        public string Command { get; set; }
        public ushort Value { get; set; }
        public byte[] RawPacket { get; set; }
    }
}
