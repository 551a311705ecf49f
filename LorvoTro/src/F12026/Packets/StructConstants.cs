using Newtonsoft.Json;
using GameReaderCommon;
using SimHub;
using LorvoTro.F12026.Packets;
#if (NETCOREAPP3_1 || NET5_0_OR_GREATER)
using System.Numerics;
#endif

#pragma warning disable 1591

namespace LorvoTro.F12026.Packets
{
    // Common constants

    public class StructConstants
    {
        public const uint cs_maxNumCarsInUDPData = 24;
        public const uint cs_maxParticipantNameLen = 32;
        public const uint cs_maxTyreStints = 8;
        public const uint cs_maxNumTyreSets = 20;
        public const uint cs_maxMarshalZonesPerLap = 21;
        public const uint cs_maxActiveAeroZonesPerLap = 8;
        public const uint cs_maxDRSZonesPerLap = 4;
        public const uint cs_maxWeatherForecastSamples = 64;
        public const uint cs_maxSessionsInWeekend = 12;

        public const uint cs_eventStringCodeLen = 4;
        public const string cs_sessionStartedEventCode = "SSTA";      // Sent when the session starts
        public const string cs_sessionEndedEventCode = "SEND";            // Sent when the session ends
        public const string cs_fastestLapEventCode = "FTLP";            // When a driver achieves the fastest lap
        public const string cs_retirementEventCode = "RTMT";            // When a driver retires
        public const string cs_drsEnabledEventCode = "DRSE";            // Race control have enabled DRS
        public const string cs_drsDisabledEventCode = "DRSD";          // Race control have disabled DRS
        public const string cs_teamMateInPitsEventCode = "TMPT";          // Your team mate has entered the Pits
        public const string cs_chequeredFlagEventCode = "CHQF";          // The chequered flag has been waved
        public const string cs_raceWinnerEventCode = "RCWN";            // The race winner is announced
        public const string cs_penaltyEventCode = "PENA";               // A penalty has been issued – details in event
        public const string cs_speedTrapEventCode = "SPTP";               // Speed trap has been triggered by fastest speed
        public const string cs_startLightsEventCode = "STLG";             // Start lights – number shown
        public const string cs_lightsOutEventCode = "LGOT";            // Lights out
        public const string cs_driveThroughServedEventCode = "DTSV";      // Drive through penalty served
        public const string cs_stopGoServedEventCode = "SGSV";            // Stop go penalty served
        public const string cs_flashbackEventCode = "FLBK";               // Flashback activated
        public const string cs_buttonStatusEventCode = "BUTN";            // Button status changed
        public const string cs_redFlagEventCode = "RDFL";               // Red flag shown
        public const string cs_overtakeEventCode = "OVTK";               // Overtake occurred
        public const string cs_safetyCarEventCode = "SCAR";               // Safety car event
        public const string cs_collisionEventCode = "COLL";               // Collision detected

        public const uint cs_maxNumLapsInHistory = 100;
        public const uint cs_maxNumLapsInLapPositionsHistoryPacket = 50;
    }
}
