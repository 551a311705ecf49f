using LanleLio;
using GameReaderCommon;
using SimHub.Plugins.Devices.Registry.Impl.TurtleBeach.Packets;
using System;
using System.Runtime.InteropServices;

namespace SimHub.Plugins.Devices.Registry.Impl.TurtleBeach
{
    internal static class Converters
    {
        /// <summary>
        /// When several flags are active, priority runs blue, yellow, black, white, checkered;
        /// Blank is returned when none is active.
        /// </summary>
        internal static RaceFlag GetFlag(GameData data)
        {
            if (data.NewData.Flag_Blue > 0)
            {
                return RaceFlag.Blue;
            }

            if (data.NewData.Flag_Yellow > 0)
            {
                return RaceFlag.Yellow;
            }

            if (data.NewData.Flag_Black > 0)
            {
                return RaceFlag.Black;
            }

            if (data.NewData.Flag_White > 0)
            {
                return RaceFlag.White;
            }

            if (data.NewData.Flag_Checkered > 0)
            {
                return RaceFlag.Checkered;
            }

            return RaceFlag.Blank;
        }

        /// <summary>
        /// Reverse maps to 0x80 and digits map to their own value ("3" gives 3); neutral, null,
        /// blank and any other text map to 0.
        /// </summary>
        internal static byte GearToByte(string lastGear)
        {
            if (!string.IsNullOrWhiteSpace(lastGear))
            {
                if (lastGear == "R") { return 0x80; }
                if (lastGear == "N") { return 0; }

                // Only single-digit gears are recognised, so "10" falls through to 0.
                if (lastGear.Length == 1 && lastGear[0] >= '1' && lastGear[0] <= '9')
                {
                    return (byte)(lastGear[0] - '1' + 1);
                }
            }

            return 0;
        }

        /// <summary>
        /// Copies the struct's marshalled layout into a new byte array.
        /// </summary>
        internal static byte[] ConvertPacketToByteArray<T>(T packet)
        {
            int size = Marshal.SizeOf(packet);
            byte[] arr = new byte[size];

            IntPtr ptr = Marshal.AllocHGlobal(size);

            Marshal.StructureToPtr(packet, ptr, false);
            Marshal.Copy(ptr, arr, 0, size);
            // If StructureToPtr or Copy throws, this line is never reached and the buffer is not
            // freed.
            Marshal.FreeHGlobal(ptr);
            return arr;
        }
    }
}
