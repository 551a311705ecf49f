using GameReaderCommon;

namespace LorvoTro.F12020.Packets
{
    /// <summary>
    /// A flat snapshot of one moment, with whole packets plus the rows for the car being followed.
    /// </summary>
    public class F12020TelemetryContainerEx : CMPacket
    {
        public PacketSessionData PacketSessionData;

        /// <summary>
        /// The motion packet is exposed under the name PlayerMotionData.
        /// </summary>
        [ExposeName("PlayerMotionData")]
        public PacketMotionData PacketMotionData;
        public CarMotionData PlayerMotionData;

		[DoNotExpose]
        public PacketLapData PacketLapData;
        public LapData PlayerLapData;

		[DoNotExpose]
        public PacketParticipantsData PacketParticipantsData;
        public ParticipantData PlayerParticipantData;

		[DoNotExpose]
        public PacketCarTelemetryData PacketCarTelemetryData;
        public CarTelemetryData PlayerCarTelemetryData;

		[DoNotExpose]
        public PacketCarStatusData PacketCarStatusData;
        public CarStatusData PlayerCarStatusData;

		[DoNotExpose]
        public PacketCarSetupData PacketCarSetupData;
        public CarSetupData PlayerCarSetup;

		/// <summary>
		/// These read slot 0 to 3 as rear left, rear right, front left, front right.
		/// </summary>
		[DoNotExpose]
        public float sSuspensionVelocityRearLeft => PacketMotionData.m_suspensionVelocity[0];
		[DoNotExpose]
        public float sSuspensionVelocityRearRight => PacketMotionData.m_suspensionVelocity[1];
		[DoNotExpose]
        public float sSuspensionVelocityFrontLeft => PacketMotionData.m_suspensionVelocity[2];
		[DoNotExpose]
        public float sSuspensionVelocityFrontRight => PacketMotionData.m_suspensionVelocity[3];

		[DoNotExpose]
        public float sWheelSpeedRearLeft => PacketMotionData.m_wheelSpeed[0];
		[DoNotExpose]
        public float sWheelSpeedRearRight => PacketMotionData.m_wheelSpeed[1];
		[DoNotExpose]
        public float sWheelSpeedFrontLeft => PacketMotionData.m_wheelSpeed[2];
		[DoNotExpose]
        public float sWheelSpeedFrontRight => PacketMotionData.m_wheelSpeed[3];

        [DoNotExpose]
		public bool IsF1Gearing { get; set; }

		/// <summary>
		/// These return local-frame velocity even though the names say world.
		/// </summary>
		[DoNotExpose]
        public float cmWorldSpeedX => PacketMotionData.m_localVelocityX;
		[DoNotExpose]
        public float cmWorldSpeedY => PacketMotionData.m_localVelocityY;
		[DoNotExpose]
        public float cmWorldSpeedZ => PacketMotionData.m_localVelocityZ;

        public F12020TelemetryContainerEx() {}

        /// <summary>
        /// Needs every counted packet to be present, because reading Value on an empty nullable
        /// throws.
        /// </summary>
        public F12020TelemetryContainerEx(F12020TelemetryContainer source)
        {
            PacketCarSetupData = source.PacketCarSetupData.Value;
            PacketMotionData = source.PacketMotionData.Value;
            PacketSessionData = source.PacketSessionData.Value;
            PacketParticipantsData = source.PacketParticipantsData.Value;
            PacketCarTelemetryData = source.PacketCarTelemetryData.Value;
            PacketCarStatusData = source.PacketCarStatusData.Value;
            PacketLapData = source.PacketLapData.Value;

            // The player index comes from the setup packet header and is assumed valid for every
            // other packet's array.
            int playerCarIndex = PacketCarSetupData.m_header.m_playerCarIndex;
            // When spectating, the spectated car replaces the player's own car for every row
            // below.
            if (PacketSessionData.m_isSpectating > 0)
                playerCarIndex = PacketSessionData.m_spectatorCarIndex;

            PlayerCarSetup = PacketCarSetupData.m_carSetups[playerCarIndex];
            PlayerLapData = PacketLapData.m_lapData[playerCarIndex];
            PlayerParticipantData = PacketParticipantsData.m_participants[playerCarIndex];
            PlayerCarTelemetryData = PacketCarTelemetryData.m_carTelemetryData[playerCarIndex];
            PlayerCarStatusData = PacketCarStatusData.m_carStatusData[playerCarIndex];
            PlayerMotionData = PacketMotionData.m_carMotionData[playerCarIndex];
        }
    }
}
