/*
 * Keeps the latest F1 2022 packet of each kind, most of them nullable until one arrives, with a
 * receive timestamp per kind, plus a list of events and a per-car map of session history packets.
 * IsComplete reports whether seven core packet kinds were all received in the last 120 seconds.
 * Once that has held, it stays latched, so a paused session still counts as complete.
 * SecondaryPlayerCarIndex reads from the stored telemetry packet's header.
 */
using System;
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace LorvoTro.F12022.Packets
{
    public class F12022TelemetryContainer : ICMFIXXXTelemetryContainer
    {
        /// <summary>
        /// Falls back to 255 when no car telemetry packet has been stored yet.
        /// </summary>
        public int SecondaryPlayerCarIndex => PacketCarTelemetryData?.m_header.m_secondaryPlayerCarIndex ?? 255;


        /// <summary>
        /// Not nullable, unlike the other packets, so before any damage packet is stored it is a
        /// default struct whose m_carDamageData array is null.
        /// </summary>
        public PacketCarDamageData PacketCarDamageData;
        public PacketCarSetupData? PacketCarSetupData;
        public PacketMotionData? PacketMotionData;
        public PacketSessionData? PacketSessionData;
        public PacketLapData? PacketLapData;
        public PacketEventData? PacketEventData;
        public PacketParticipantsData? PacketParticipantsData;
        public PacketCarTelemetryData? PacketCarTelemetryData;
        public PacketCarStatusData? PacketCarStatusData;
        public PacketLobbyInfoData? PacketLobbyInfoData;
        public DateTime PacketCarSetupDataReceived;
        public DateTime PacketMotionDataReceived;
        public DateTime PacketSessionDataReceived;
        public DateTime PacketLapDataReceived;
        public DateTime PacketEventDataReceived;
        public DateTime PacketParticipantsDataReceived;
        public DateTime PacketCarTelemetryDataReceived;
        public DateTime PacketCarStatusDataReceived;
        public DateTime PacketCarDamageDataReceived;
        public DateTime PacketSessionHistoryDataReceived;
        public List<EventData> EventHistory { get; } = new List<EventData>();
        /// <summary>
        /// Keyed by car index, so it holds one session history packet per car.
        /// </summary>
        public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();

        /// <summary>
        /// Latch set by the first complete IsComplete call; nothing shown here clears it.
        /// </summary>
        private bool HasBeenValid;

        public bool IsComplete()
        {
            // A packet counts only if its timestamp is within the last 120 seconds of local time;
            // an unset timestamp is DateTime.MinValue and never passes.
            var cutOffTime = DateTime.Now.AddSeconds(-120);
            var isComplete = PacketCarSetupDataReceived > cutOffTime
                && PacketMotionDataReceived > cutOffTime
                && PacketSessionDataReceived > cutOffTime
                && PacketLapDataReceived > cutOffTime
                && PacketParticipantsDataReceived > cutOffTime
                && PacketCarTelemetryDataReceived > cutOffTime
                && PacketCarStatusDataReceived > cutOffTime;
            // Once true, this stays true even after the packets go stale.
            HasBeenValid = isComplete || HasBeenValid;
            // After the data has been complete once, a paused game (m_gamePaused > 0) is reported
            // complete even if, say, no motion packet has arrived for three minutes.
            if (HasBeenValid && PacketSessionData.Value.m_gamePaused > 0)
                return true;


            return isComplete;
        }
        public DateTime PacketLobbyInfoDataReceived;

        public PacketFinalClassificationData? PacketFinalClassificationData;
        public DateTime PacketFinalClassificationReceived;
    }
}
