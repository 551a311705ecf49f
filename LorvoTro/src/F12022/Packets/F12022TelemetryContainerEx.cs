/*
 * Snapshot of an F12022TelemetryContainer. It copies the stored packet values out of their
 * nullable fields and takes its own copy of the session history map. It then picks one car index,
 * the player's or the spectated car's, and pulls that car's entry from each per-car array into the
 * Player* fields. The ExposeName and DoNotExpose attributes mark members as renamed or hidden. The
 * source must already hold the seven packets read through .Value, or the constructor throws
 * InvalidOperationException. Lobby, final classification and damage data are optional.
 */
using GameReaderCommon;
using System.Collections.Generic;
using System.Linq;
using TaltaZa.Extensions;

namespace LorvoTro.F12022.Packets
{
    public class F12022TelemetryContainerEx : CMPacket
    {
        /// <summary>
        /// Leaves every field at its default, with an empty history dictionary.
        /// </summary>
        public F12022TelemetryContainerEx()
        {

        }
        public F12022TelemetryContainerEx(F12022TelemetryContainer source)
        {
            PacketCarSetupData = source.PacketCarSetupData.Value;
            PacketMotionData = source.PacketMotionData.Value;
            PacketSessionData = source.PacketSessionData.Value;
            PacketParticipantsData = source.PacketParticipantsData.Value;
            PacketCarTelemetryData = source.PacketCarTelemetryData.Value;
            PacketCarStatusData = source.PacketCarStatusData.Value;
            PacketLapData = source.PacketLapData.Value;
            // The copy is made while holding the source dictionary's lock, so writers that take
            // the same lock cannot change it during enumeration. The snapshot then owns a separate
            // dictionary that later writes do not touch.
            lock (source.PacketSessionHistoryData)
            {
                PacketSessionHistoryData = source.PacketSessionHistoryData.ToDictionary(i => i.Key, i => i.Value);
            }

            // The car index comes from the setup packet's header. When m_isSpectating > 0 it is
            // replaced by the spectated car, so every Player* field below describes that car.
            var carIndex = PacketCarSetupData.m_header.m_playerCarIndex;
            if (PacketSessionData.m_isSpectating > 0) carIndex = PacketSessionData.m_spectatorCarIndex;

            if (source.PacketLobbyInfoData.HasValue)
            {
                PacketLobbyInfoData = source.PacketLobbyInfoData.Value;
                // Uses the same car index into the lobby array as into the other per-car arrays.
                PlayerLobbyInfoData = PacketLobbyInfoData.m_lobbyPlayers[carIndex];
            }

            if (source.PacketFinalClassificationData.HasValue)
            {
                PacketFinalClassificationData = source.PacketFinalClassificationData.Value;
            }

            PlayerCarSetup = PacketCarSetupData.m_carSetups[carIndex];
            PlayerLapData = PacketLapData.m_lapData[carIndex];
            PlayerParticipantData = PacketParticipantsData.m_participants[carIndex];
            PlayerCarTelemetryData = PacketCarTelemetryData.m_carTelemetryData[carIndex];
            PlayerCarStatusData = PacketCarStatusData.m_carStatusData[carIndex];
            PlayerMotionData = PacketMotionData.m_carMotionData[carIndex];
            // A damage packet that was never stored has a null array, so a placeholder
            // CarDamageData is built from a one-byte buffer instead of indexing into null.
            PacketCarDamageData = source.PacketCarDamageData;
            if (PacketCarDamageData.m_carDamageData != null)
                PlayerCarDamageData = PacketCarDamageData.m_carDamageData[carIndex];
            else PlayerCarDamageData = (new byte[1]).ConvertToPacket<CarDamageData>();
            // Cars with no history entry yet get a default PacketSessionHistoryData rather than an
            // exception.
            PlayerLapHistoryData = PacketSessionHistoryData.GetValueOrDefault(carIndex, default(PacketSessionHistoryData));
        }

        public PacketCarDamageData PacketCarDamageData;
        public PacketSessionData PacketSessionData;
        [ExposeName("PlayerMotionData")]
        public PacketMotionData PacketMotionData;
        public CarDamageData PlayerCarDamageData;
        public PacketSessionHistoryData PlayerLapHistoryData;
        public CarMotionData PlayerMotionData;
        [DoNotExpose]
        public PacketLapData PacketLapData;
        [DoNotExpose]
        public PacketLobbyInfoData PacketLobbyInfoData;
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
        public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();

        /// <summary>
        /// Get-only, so it can only be set by the constructor above. Otherwise it stays default.
        /// </summary>
        public PacketFinalClassificationData PacketFinalClassificationData { get; }

        /// <summary>
        /// These accessors index the motion packet's per-wheel arrays by casting WheelIndex values
        /// to int.
        /// </summary>
        [DoNotExpose] public float sSuspensionVelocityRearLeft { get { return PacketMotionData.m_suspensionVelocity[(int)WheelIndex.RearLeft]; } }
        [DoNotExpose] public float sSuspensionVelocityRearRight { get { return PacketMotionData.m_suspensionVelocity[(int)WheelIndex.RearRight]; } }
        [DoNotExpose] public float sSuspensionVelocityFrontLeft { get { return PacketMotionData.m_suspensionVelocity[(int)WheelIndex.FrontLeft]; } }
        [DoNotExpose] public float sSuspensionVelocityFrontRight { get { return PacketMotionData.m_suspensionVelocity[(int)WheelIndex.FrontRight]; } }
        [DoNotExpose] public float sWheelSpeedRearLeft { get { return PacketMotionData.m_wheelSpeed[(int)WheelIndex.RearLeft]; } }
        [DoNotExpose] public float sWheelSpeedRearRight { get { return PacketMotionData.m_wheelSpeed[(int)WheelIndex.RearRight]; } }
        [DoNotExpose] public float sWheelSpeedFrontLeft { get { return PacketMotionData.m_wheelSpeed[(int)WheelIndex.FrontLeft]; } }
        [DoNotExpose] public float sWheelSpeedFrontRight { get { return PacketMotionData.m_wheelSpeed[(int)WheelIndex.FrontRight]; } }
        [DoNotExpose] public bool IsF1Gearing { get; set; } = false;
        /// <summary>
        /// These three read the motion packet's m_localVelocityX/Y/Z components as they stand.
        /// </summary>
        [DoNotExpose] public float cmWorldSpeedX => PacketMotionData.m_localVelocityX;
        [DoNotExpose] public float cmWorldSpeedY => PacketMotionData.m_localVelocityY;
        [DoNotExpose] public float cmWorldSpeedZ => PacketMotionData.m_localVelocityZ;
    }
}
