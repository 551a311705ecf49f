/*
 * Holds the latest 2020 packet of each type together with its local receive time, a growing list
 * of events, and a completeness test that readers can poll.
 */
using System;
using System.Collections.Generic;

namespace LorvoTro.F12020.Packets
{
    public class F12020TelemetryContainer : ICMFIXXXTelemetryContainer
    {
        public PacketCarSetupData? PacketCarSetupData;
        public PacketMotionData? PacketMotionData;
        public PacketSessionData? PacketSessionData;
        public PacketLapData? PacketLapData;
        public PacketEventData? PacketEventData;
        public PacketParticipantsData? PacketParticipantsData;
        public PacketCarTelemetryData? PacketCarTelemetryData;
        public PacketCarStatusData? PacketCarStatusData;
        public PacketLobbyInfoData? PacketLobbyInfoData;
        public PacketFinalClassificationData? PacketFinalClassificationData;

        public List<EventData> EventHistory { get; } = new List<EventData>();

        public DateTime PacketCarSetupDataReceived;
        public DateTime PacketMotionDataReceived;
        public DateTime PacketSessionDataReceived;
        public DateTime PacketLapDataReceived;
        public DateTime PacketEventDataReceived;
        public DateTime PacketParticipantsDataReceived;
        public DateTime PacketCarTelemetryDataReceived;
        public DateTime PacketCarStatusDataReceived;
        /// <summary>
        /// Latches to true the first time IsComplete finds every required packet fresh, and never
        /// returns to false within this object.
        /// </summary>
        private bool HasBeenValid = false;
        public DateTime PacketLobbyInfoDataReceived;
        public DateTime PacketFinalClassificationReceived;
        /// <summary>
        /// Falls back to 255 when no car telemetry packet has been stored.
        /// </summary>
        public int SecondaryPlayerCarIndex => PacketCarTelemetryData?.m_header.m_secondaryPlayerCarIndex ?? 255;

        /// <summary>
        /// Requires car setup, motion, session, lap, participants, telemetry and status packets,
        /// each received within the last 120 seconds. A stamp that was never set is
        /// DateTime.MinValue and counts as stale. Once the test has passed, a paused session keeps
        /// the result true however old the packets become. Example: packets stop arriving and the
        /// game is paused; 200 seconds later valid is false, but true is returned.
        /// </summary>
        public bool IsComplete()
        {
            DateTime datelow = DateTime.Now.AddSeconds(-120);

            bool valid = PacketCarSetupDataReceived > datelow &&
                    PacketMotionDataReceived > datelow &&
                    PacketSessionDataReceived > datelow &&
                    PacketLapDataReceived > datelow &&
                    PacketParticipantsDataReceived > datelow &&
                    PacketCarTelemetryDataReceived > datelow &&
                    PacketCarStatusDataReceived > datelow;

            HasBeenValid = valid || HasBeenValid;
            if (HasBeenValid && PacketSessionData.Value.m_gamePaused > 0)
                return true;
            return valid;
        }
    }
}
