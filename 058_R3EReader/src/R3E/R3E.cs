using System;

// RaceRoom's shared memory ("$R3E"), as the game publishes it (its r3e.h header): constants, unit
// helpers (here) and the data layout (Data.cs, Pack 1). Version 3 is the current layout; version 2
// is read through R3EVersion2.
namespace R3E.Constant
{
    public static class SharedMemory
    {
        public const string Name = "$R3E";
    }

    public enum Session
    {
        Unavailable = -1,
        Practice = 0,
        Qualify = 1,
        Race = 2,
        Warmup = 3,
    }

    public enum SessionPhase
    {
        Unavailable = -1,
        Garage = 1,
        Gridwalk = 2,
        Formation = 3,
        Countdown = 4,
        Green = 5,
        Checkered = 6,
    }

    public enum TireSubtype
    {
        Unavailable = -1,
        Primary = 0,
        Alternate = 1,
        Soft = 2,
        Medium = 3,
        Hard = 4,
    }

    /// <summary>TireOnMtrl values.</summary>
    public enum MtrlType
    {
        Unavailable = -1,
        None = 0,
        Tarmac = 1,
        Grass = 2,
        Dirt = 3,
        Gravel = 4,
        Rumble = 5,
    }
}

namespace R3E
{
    public static class Utilities
    {
        public static double RpsToRpm(double rps)
        {
            return rps * (60 / (2 * Math.PI));
        }

        public static double MpsToKph(double mps)
        {
            return mps * 3.6;
        }

        public static double RadianToDegree(double radian)
        {
            return radian * (180 / Math.PI);
        }
    }
}
