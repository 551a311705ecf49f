using System;

// RaceRoom's shared memory ("$R3E"), as the game publishes it (its r3e.h header): constants, unit
// helpers (here) and the data layout (Data.cs, Pack 1). Version 3 is the current layout; version 2
// is read through R3EVersion2.
namespace R3E.Constant
{
    public enum Session
    {
        Unavailable = -1,
        Practice = 0,
        Qualify = 1,
        Race = 2,
        Warmup = 3,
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
    }
}
