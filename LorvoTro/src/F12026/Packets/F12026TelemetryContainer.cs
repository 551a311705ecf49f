/*
 * Holds the latest packet of each kind from the game, the UTC time each kind last arrived,
 * race-control state, the last safety car and DRS-disabled events, an event list and per-car
 * session history and tyre-set dictionaries. Packet fields stay null until a packet is stored.
 * IsComplete judges from the arrival times whether a snapshot can be taken. The
 * F12026TelemetryContainerEx constructor then copies everything, reading the eight packets
 * IsComplete checks through .Value and locking the event list and both dictionaries while it
 * copies them.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LorvoTro.F12026.Packets
{
    public class F12026TelemetryContainer : ICMFIXXXTelemetryContainer
    {
        /// <summary>
        /// Reads the index from the header of the latest car telemetry packet, or returns 255 when
        /// no such packet is stored.
        /// </summary>
        public int SecondaryPlayerCarIndex => this.PacketCarTelemetryData?.m_header.m_secondaryPlayerCarIndex ?? 255;
        public PacketLapPositionsData? PacketLapPositionsData { get; set; }
        public int StartLights;
        public bool RedFlagShown;
        public bool? RaceControlDRSEnabled;

        public PacketCarDamageData PacketCarDamageData;
        public PacketCarTelemetry2Data? PacketCarTelemetry2Data;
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
        public PacketTimeTrialData? PacketTimeTrialData;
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
        public DateTime PacketLapPositonsDataReceived { get; set; }
        public DateTime PacketSessionHistoryDataReceived;
        public DateTime PacketTimeTrialDataReceived;
        private bool HasBeenValid;
        public DateTime PacketCarTelemetry2DataReceived { get; set; }
        public DateTime PacketLobbyInfoDataReceived;
        public PacketFinalClassificationData? PacketFinalClassificationData;
        public DateTime PacketFinalClassificationReceived;

        /// <summary>
        /// Only arrival times are checked. Each of the eight listed kinds must have arrived within
        /// the last 120 seconds of DateTime.UtcNow, so the Received fields must hold UTC times. A
        /// field that was never set holds DateTime.MinValue and fails the check. Example: motion
        /// data last received 121 seconds ago makes the result false.
        /// </summary>
        public bool IsComplete()
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(-120);

            bool complete = (PacketCarSetupDataReceived > limit
                && PacketMotionDataReceived > limit
                && PacketSessionDataReceived > limit
                && PacketLapDataReceived > limit
                && PacketParticipantsDataReceived > limit
                && PacketCarTelemetryDataReceived > limit
                && PacketCarStatusDataReceived > limit
                && PacketMotionExDataReceived > limit
                );

            // HasBeenValid latches: once a call finds all eight kinds fresh, it stays true. Later
            // calls then return true whenever the session packet reports m_gamePaused above zero,
            // even if the arrival times have gone stale.
            HasBeenValid = (complete || HasBeenValid);

            if (HasBeenValid && PacketSessionData.Value.m_gamePaused > 0)
            {
                return true;
            }

            return complete;
        }

        /// <summary>
        /// F12026TelemetryContainerEx locks this list while copying it.
        /// </summary>
        public List<EventData> EventHistory { get;  } =
            new List<EventData>();


        public EventDRSDisabled LastDRSDisabledEvent = new EventDRSDisabled()
        {
            reason = 255
        };
        public EventSafetyCar LastSafetyCarEvent = new EventSafetyCar()
        {
            eventType = 255
        };

        /// <summary>
        /// Both dictionaries are keyed by car index, and F12026TelemetryContainerEx looks up the
        /// player's entry by that same index.
        /// </summary>
        public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();
        public Dictionary<int, PacketTyreSetsData> PacketTyreSetsData = new Dictionary<int, PacketTyreSetsData>();
    }
}
