/*
 * Combinable capability flags, one bit per member, so Racing | BasicTelemetry equals 9.
 */
using System;

namespace GameReaderCommon
{
    [Flags]
    public enum GameFeatures
    {
        None = 0,
        Racing = 1,
        Flight = 2,
        Guns = 4,
        BasicTelemetry = 8,
        DashOnly = 16,
    }
}
