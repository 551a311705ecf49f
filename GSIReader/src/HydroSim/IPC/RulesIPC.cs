using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// Pack = 1 gives no padding, so each field starts right after the previous one and the order
    /// must match the writer byte for byte.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RulesIPC
    {
        // session start times (unix timestamp floats)
        public float practiceStartTime;
        public float qualifyingStartTime;
        public float raceStartTime;
        public float windSpeed;

        // Session lengths (minutes unless otherwise specified)
        public uint raceLength;
        /// <summary>
        /// Unlike the surrounding lengths, this value is in seconds.
        /// </summary>
        public uint raceStartClock;         // Race clock start time (seconds)
        public uint qualifyingLength;
        public uint qualifyingTime;
        public uint practiceTime;
        public uint maxPenaltiesDQ;

        // Track configuration
        public int courseLayout;            // -1 = not specified by server

        // Booleans / bitfields
        [MarshalAs(UnmanagedType.U1)] public bool oneMinutePin;
        /// <summary>
        /// Each of these bools is marshalled as one byte; without U1 the default would take four
        /// bytes and shift every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public bool allowReset;
        [MarshalAs(UnmanagedType.U1)] public bool washdowns;
        [MarshalAs(UnmanagedType.U1)] public bool drivingAids;  // Driving aids (traction/stability)
        [MarshalAs(UnmanagedType.U1)] public bool qualifyingAutoBuoyReset;

        // New bitfield values
        public byte sessionTransition;      // kRuleSession: 0=Manual, 1=Timed, 2=Clock
        /// <summary>
        /// With Pack = 1 this uint sits right after a single byte, so it is unaligned in memory.
        /// </summary>
        public uint sessionCooldown;        // kRuleSessionCooldown: minutes after checkered flag
        public uint scoreUpTime;
        public byte scoreUpType;            // kRuleScoreUp: 0=None, 1=Points, 2=Percentage
        public byte racePenaltySeverity;    // kRuleRacePenaltySeverity: 0=Light, 1=Strict
    }
}
