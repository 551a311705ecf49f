/*
 * Holds the latest decoded F1 2023 packet of each type with its arrival time, plus per-car session
 * history and tyre set dictionaries, an event list and race-control flags. IsComplete uses the
 * arrival times to decide whether the stored set is fresh enough to use.
 */
using System;
using System.Collections.Generic;
using LorvoTro.F12023.Packets;

namespace LorvoTro.F12023.Packets
{
    public class F12023TelemetryContainer : ICMFIXXXTelemetryContainer
    {
        public F12023TelemetryContainer()
        {

        }
        public int StartLights;
        public bool RedFlagShown;
        public bool? RaceControlDRSEnabled;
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
        public PacketMotionExData? PacketMotionExData;
        public DateTime PacketTyreSetsDataReceived;
        public DateTime PacketMotionExDataReceived;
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

        public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new();
        /// <summary>
        /// Reads the secondary player index from the latest telemetry header, so it stays 255 until
        /// a telemetry packet has been stored.
        /// </summary>
        public int SecondaryPlayerCarIndex => PacketCarTelemetryData?.m_header.m_secondaryPlayerCarIndex ?? 255; // invalid by default

        public Dictionary<int, PacketTyreSetsData> PacketTyreSetsData = new();

        /// <summary>
        /// Latches true the first time all timed packets are in sync and is never cleared here,
        /// which lets IsComplete accept stale data while the game is paused.
        /// </summary>
        private bool HasBeenValid = false;
        public DateTime PacketLobbyInfoDataReceived;
        public PacketFinalClassificationData? PacketFinalClassificationData;
        public DateTime PacketFinalClassificationReceived;

        public List<EventData> EventHistory { get; } = new();

        /// <summary>
        /// Data counts as complete when the eight packet types checked below all arrived within the
        /// last 120 seconds; lobby, event, damage, history, tyre set and final classification times
        /// are not checked. Example: if motion data last came 130 seconds ago, inSync is false, but
        /// if the set was valid once and the session packet says the game is paused, true is still
        /// returned.
        /// </summary>
        public bool IsComplete()
        {
            var threshold = DateTime.Now.AddSeconds(-120);
            bool inSync = PacketCarSetupDataReceived > threshold
                   && PacketMotionDataReceived > threshold
                   && PacketSessionDataReceived > threshold
                   && PacketLapDataReceived > threshold
                   && PacketParticipantsDataReceived > threshold
                   && PacketCarTelemetryDataReceived > threshold
                   && PacketCarStatusDataReceived > threshold
                   && PacketMotionExDataReceived > threshold
            ;

            HasBeenValid = inSync || HasBeenValid;

            // bypass timestamp check during PAUSE
            if (HasBeenValid)
            {
                if (PacketSessionData.Value.m_gamePaused > 0)
                    return true;
            }

            return inSync;
        }
    }
}
