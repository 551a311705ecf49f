/*
 * Holds the latest F1 2025 packets and their receive times, plus time helpers for lap records. The
 * container keeps one nullable struct per packet type next to a receive timestamp, along with the
 * event list, dictionaries of session history and tyre sets, and a few race-control flags.
 * IsComplete uses the timestamps to decide whether enough recent data exists. The extension
 * classes combine split minute and millisecond fields into whole milliseconds.
 */
using LorvoTro.F12021.Packets;
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace LorvoTro.F12025.Packets
{
    public class F12025TelemetryContainer : ICMFIXXXTelemetryContainer
    {
        public int StartLights = 0;

        public int SecondaryPlayerCarIndex
        {
            get
            {
                // Reads the index from the stored car telemetry header, and falls back to 0xff
                // when no such packet has been stored yet.
                return this.PacketCarTelemetryData?.m_header.m_secondaryPlayerCarIndex ?? 0xff;
            }
        }
        public bool RedFlagShown = false;
        /// <summary>
        /// Null by default, which is distinct from an explicit true or false.
        /// </summary>
        public bool? RaceControlDRSEnabled = null;
        
        public PacketCarDamageData PacketCarDamageData;
        public PacketCarSetupData? PacketCarSetupData;
        public PacketMotionData? PacketMotionData;

        public PacketSessionData? PacketSessionData;
        public PacketLapData? PacketLapData;
        public PacketEventData? PacketEventData;
        public PacketParticipantsData? PacketParticipantsData;
        public PacketCarTelemetryData? PacketCarTelemetryData;
        public PacketCarStatusData? PacketCarStatusData;
        public PacketLapPositionsData? PacketLapPositionsData { get; internal set; }
        public PacketLobbyInfoData? PacketLobbyInfoData;
        public PacketMotionExData? PacketMotionExData;
        public PacketTimeTrialData? PacketTimeTrialData;
        /// <summary>
        /// Every receive time starts at tick 0, far in the past, so a packet type that was never
        /// received fails IsComplete's 120-second freshness test.
        /// </summary>
        public DateTime PacketTyreSetsDataReceived = new DateTime(0);
        public DateTime PacketMotionExDataReceived = new DateTime(0);
        public DateTime PacketCarSetupDataReceived = new DateTime(0);
        public DateTime PacketMotionDataReceived = new DateTime(0);
        public DateTime PacketSessionDataReceived = new DateTime(0);
        public DateTime PacketLapDataReceived = new DateTime(0);
        public DateTime PacketEventDataReceived = new DateTime(0);
        public DateTime PacketParticipantsDataReceived = new DateTime(0);
        public DateTime PacketCarTelemetryDataReceived = new DateTime(0);
        public DateTime PacketCarStatusDataReceived = new DateTime(0);
        public DateTime PacketCarDamageDataReceived = new DateTime(0);
        public DateTime PacketSessionHistoryDataReceived = new DateTime(0);
        public DateTime PacketTimeTrialDataReceived = new DateTime(0);

        public List<EventData> EventHistory { get; } = new List<EventData>();

        /// <summary>
        /// Both start with the field set to 0xff rather than the struct default of 0.
        /// </summary>
        public EventDRSDisabled LastDRSDisabledEvent = new EventDRSDisabled() { reason = 0xff};
        public EventSafetyCar LastSafetyCarEvent = new EventSafetyCar() { eventType = 0xff };

        /// <summary>
        /// Each dictionary holds one packet per int key, and assigning to an existing key replaces
        /// the earlier packet.
        /// </summary>
        public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();
        public Dictionary<int, F12025.Packets.PacketTyreSetsData> PacketTyreSetsData = new Dictionary<int, PacketTyreSetsData>();

        bool HasBeenValid = false;
        /// <summary>
        /// Returns true when the eight listed packet types all arrived within the last 120 seconds;
        /// tyre sets, events, damage, session history, lobby, lap positions, time trial and final
        /// classification are not required. Once this holds, HasBeenValid latches. After that, a
        /// paused session (m_gamePaused above 0) keeps returning true even as the timestamps age,
        /// for example during a ten-minute pause.
        /// </summary>
        public bool IsComplete()
        {

            var invalidBefore = DateTime.UtcNow.AddSeconds(-120);

            var isCompleteNow =
                PacketCarSetupDataReceived > invalidBefore &&
                PacketMotionDataReceived > invalidBefore &&
                PacketSessionDataReceived > invalidBefore &&
                PacketLapDataReceived > invalidBefore &&
                PacketParticipantsDataReceived > invalidBefore &&
                PacketCarTelemetryDataReceived > invalidBefore &&
                PacketCarStatusDataReceived > invalidBefore &&
                PacketMotionExDataReceived > invalidBefore;

            HasBeenValid = isCompleteNow || HasBeenValid;
            if (HasBeenValid && PacketSessionData.Value.m_gamePaused > 0)
                return true;
            
            return isCompleteNow;
        }

        public DateTime PacketLapPositonsDataReceived { get; internal set; }
        public DateTime PacketLobbyInfoDataReceived;
        public PacketFinalClassificationData? PacketFinalClassificationData;
        public DateTime PacketFinalClassificationReceived;
    }

    /// <summary>
    /// Each helper adds minutes × 60000 to the millisecond part; for example, 1 minute and 23456 ms
    /// give 83456 ms.
    /// </summary>
    public static class LapDataExtensions
    {
        public static int m_sector1TimeInMS(this LapData lap)
        {
            return lap.m_sector1TimeMSPart + lap.m_sector1TimeMinutesPart * 60 * 1000;
        }
        public static int m_sector2TimeInMS(this LapData lap)
        {
            return lap.m_sector2TimeMSPart + lap.m_sector2TimeMinutesPart * 60 * 1000;
        }
        public static int m_deltaToRaceLeaderInMS(this LapData lap)
        {
            return lap.m_deltaToRaceLeaderMSPart + lap.m_deltaToRaceLeaderMinutesPart * 60 * 1000;
        }
        public static int m_deltaToCarInFrontInMS(this LapData lap)
        {
            return lap.m_deltaToCarInFrontMSPart + lap.m_deltaToCarInFrontMinutesPart * 60 * 1000;
        }
    }
    /// <summary>
    /// Same conversion for history laps, with a third sector included; for example, 2 minutes and
    /// 5000 ms give 125000 ms.
    /// </summary>
    public static class LapHistoryDataExtensions
    {
        public static int m_sector1TimeInMS(this LapHistoryData lap)
        {
            return lap.m_sector1TimeMSPart + lap.m_sector1TimeMinutesPart * 60 * 1000;
        }
        public static int m_sector2TimeInMS(this LapHistoryData lap)
        {
            return lap.m_sector2TimeMSPart + lap.m_sector2TimeMinutesPart * 60 * 1000;
        }
        public static int m_sector3TimeInMS(this LapHistoryData lap)
        {
            return lap.m_sector3TimeMSPart + lap.m_sector3TimeMinutesPart * 60 * 1000;
        }
    }

}
