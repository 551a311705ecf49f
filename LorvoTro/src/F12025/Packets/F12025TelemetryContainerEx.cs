using GameReaderCommon;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using TaltaZa.Extensions;

namespace LorvoTro.F12025.Packets
{
    /// <summary>
    /// Snapshot of one moment of the session, built from a live container; per-car arrays are
    /// reduced to the car being followed, and the collections are copied so later packets do not
    /// change this snapshot.
    /// </summary>
    public class F12025TelemetryContainerEx : CMPacket
    {
        public PacketCarDamageData PacketCarDamageData;

        public PacketMotionExData PacketMotionExData;

        public F12025TelemetryContainerEx()
        {

        }
        public F12025TelemetryContainerEx(F12025TelemetryContainer source)
        {
            // Reading .Value throws if a required packet has not arrived yet, so build this only
            // once the source reports it is complete.
            PacketCarSetupData = source.PacketCarSetupData.Value;

            PacketMotionData = source.PacketMotionData.Value;

            PacketSessionData = source.PacketSessionData.Value;

            PacketParticipantsData = source.PacketParticipantsData.Value;

            PacketCarTelemetryData = source.PacketCarTelemetryData.Value;

            PacketCarStatusData = source.PacketCarStatusData.Value;

            PacketLapData = source.PacketLapData.Value;

            // The shared dictionaries and event list are locked while they are copied, because the
            // packet reader may add to them at the same moment.
            lock (source.PacketSessionHistoryData)
            {
                PacketSessionHistoryData = source.PacketSessionHistoryData
                    .ToDictionary(i => i.Key, i => i.Value);
            }

            PacketMotionExData = source.PacketMotionExData.Value;

            // The followed car is the player's car unless the session is spectating, in which case
            // the spectated car's index is used for every per-car lookup below.
            byte iPlayerCarIndex = PacketCarSetupData.m_header.m_playerCarIndex;
            if (PacketSessionData.m_isSpectating > 0)
            {
                iPlayerCarIndex = PacketSessionData.m_spectatorCarIndex;
            }

            if (source.PacketLobbyInfoData != null)
            {
                PacketLobbyInfoData = source.PacketLobbyInfoData.Value;
                // Lobby and final classification are optional; if
                // they are missing, these fields keep their default values.
                PlayerLobbyInfoData = PacketLobbyInfoData.m_lobbyPlayers[iPlayerCarIndex];
            }

            if (source.PacketFinalClassificationData != null)
            {
                PacketFinalClassificationData = source.PacketFinalClassificationData.Value;
            }


            PlayerCarSetup = PacketCarSetupData.m_carSetupData[iPlayerCarIndex];
            PlayerLapData = PacketLapData.m_lapData[iPlayerCarIndex];
            PlayerParticipantData = PacketParticipantsData.m_participants[iPlayerCarIndex];
            PlayerCarTelemetryData = PacketCarTelemetryData.m_carTelemetryData[iPlayerCarIndex];
            PlayerCarStatusData = PacketCarStatusData.m_carStatusData[iPlayerCarIndex];
            PlayerMotionData = PacketMotionData.m_carMotionData[iPlayerCarIndex];

            // Damage data is not nullable in the source, so a missing packet shows up as a null
            // array rather than a null packet.
            PacketCarDamageData = source.PacketCarDamageData;

            if (PacketCarDamageData.m_carDamageData != null)
            {
                PlayerCarDamageData = PacketCarDamageData.m_carDamageData[iPlayerCarIndex];
            }
            else
            {
                // With no damage array, a zeroed buffer is converted so that a zeroed damage
                // record is still returned.
                PlayerCarDamageData = PacketUtilities.ConvertToPacket<CarDamageData>(new byte[System.Runtime.InteropServices.Marshal.SizeOf(typeof(CarDamageData))]);
            }

            lock (source.PacketTyreSetsData)
            {
                PacketTyreSetsData = source.PacketTyreSetsData
                    .ToDictionary(i => i.Key, i => i.Value);
            }
            lock (source.EventHistory)
            {
                EventHistory = source.EventHistory.ToList();
            }
            // A car with no tyre-set packet yet gets a default entry whose array is null, so the
            // fitted set is only read when the array exists.
            PlayerTyreSetData = this.PacketTyreSetsData.GetValueOrDefault(iPlayerCarIndex);

            if (PlayerTyreSetData.m_tyreSetData != null)
            {
                PlayerFittedTyreSetData = PlayerTyreSetData.m_tyreSetData.ItemAtIndexOrDefault(PlayerTyreSetData.m_fittedIdx);
            }

            // Time trial and lap position data are optional and fall back to their defaults.
            PacketTimeTrialData = source.PacketTimeTrialData ?? default;

            PacketLapPositionsData = source.PacketLapPositionsData ?? default;

            PlayerLapHistoryData = this.PacketSessionHistoryData.GetValueOrDefault(iPlayerCarIndex);

            RaceControlDRSEnabled = source.RaceControlDRSEnabled;
            RedFlagShown = source.RedFlagShown;
            StartLights = source.StartLights;
            LastSafetyCarEvent = source.LastSafetyCarEvent;
            LastDRSDisabledEvent = source.LastDRSDisabledEvent;
        }

        public EventDRSDisabled LastDRSDisabledEvent { get; }

        public PacketTyreSetsData PlayerTyreSetData;

        public TyreSetData PlayerFittedTyreSetData;

        public PacketSessionData PacketSessionData;

        [DoNotExpose]
        public PacketMotionData PacketMotionData;

        /// <summary>
        /// Wheel-indexed arrays are ordered rear left, rear right, front left, front right.
        /// </summary>
        [DoNotExpose]
        public float sSuspensionVelocityRearLeft => PacketMotionExData.m_suspensionVelocity[0];

        [DoNotExpose]
        public float sSuspensionVelocityRearRight => PacketMotionExData.m_suspensionVelocity[1];

        [DoNotExpose]
        public float sSuspensionVelocityFrontLeft => PacketMotionExData.m_suspensionVelocity[2];

        [DoNotExpose]
        public float sSuspensionVelocityFrontRight => PacketMotionExData.m_suspensionVelocity[3];

        [DoNotExpose]
        public float sWheelSpeedRearLeft => PacketMotionExData.m_wheelSpeed[0];

        [DoNotExpose]
        public float sWheelSpeedRearRight => PacketMotionExData.m_wheelSpeed[1];

        [DoNotExpose]
        public float sWheelSpeedFrontLeft => PacketMotionExData.m_wheelSpeed[2];

        [DoNotExpose]
        public float sWheelSpeedFrontRight => PacketMotionExData.m_wheelSpeed[3];


        /// <summary>
        /// These expose the local velocity fields under world-speed names.
        /// </summary>
        [DoNotExpose]
        public float cmWorldSpeedX => PacketMotionExData.m_localVelocityX;

        [DoNotExpose]
        public float cmWorldSpeedY => PacketMotionExData.m_localVelocityY;

        [DoNotExpose]
        public float cmWorldSpeedZ => PacketMotionExData.m_localVelocityZ;

        [DoNotExpose]
        public bool IsF1Gearing
        {
            get; set;
        }


        public CarDamageData PlayerCarDamageData;

        public PacketSessionHistoryData PlayerLapHistoryData;

        public CarMotionData PlayerMotionData;

        [DoNotExpose]
        public PacketLapData PacketLapData;

        [DoNotExpose]
        public PacketLobbyInfoData PacketLobbyInfoData;

        public PacketFinalClassificationData PacketFinalClassificationData;

        public LapData PlayerLapData;

        [DoNotExpose]
        public PacketParticipantsData PacketParticipantsData;

        public ParticipantData PlayerParticipantData;

        public PacketCarTelemetryData PacketCarTelemetryData;

        public CarTelemetryData PlayerCarTelemetryData;

        [DoNotExpose]
        public PacketCarStatusData PacketCarStatusData;

        public CarStatusData PlayerCarStatusData;

        public LobbyInfoData PlayerLobbyInfoData;

        [DoNotExpose]
        public PacketCarSetupData PacketCarSetupData;

        public CarSetupData PlayerCarSetup;

        public PacketTimeTrialData PacketTimeTrialData;

        private object PacketLapPositionsData;

        public EventSafetyCar LastSafetyCarEvent;
        [JsonProperty(ItemConverterType = typeof(F25AbstractEventDataConverter))]
        [DoNotExpose]
        public List<EventData> EventHistory;
        public bool? RaceControlDRSEnabled;
        public bool RedFlagShown;
        public int StartLights;
        public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();
        public Dictionary<int, PacketTyreSetsData> PacketTyreSetsData = new Dictionary<int, PacketTyreSetsData>();
    }
}
