/*
 * Builds a flat snapshot centred on one car from an F12021TelemetryContainer. The constructor
 * copies the stored packets and picks the car to follow: the player car from the car setup header,
 * or the spectated car while spectating. It then pulls that car's entry out of each per-car array.
 * Packet-level data stays alongside the per-car fields, and the s- and cm-prefixed properties read
 * values from the motion packet on each access.
 */
using GameReaderCommon;
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace LorvoTro.F12021.Packets
{
	public class F12021TelemetryContainerEx : CMPacket
	{
		/// <summary>
		/// Leaves every packet at its default value; only the session history dictionary is
		/// allocated.
		/// </summary>
		public F12021TelemetryContainerEx()
		{

		}

		public F12021TelemetryContainerEx(F12021TelemetryContainer source)
		{

			// .Value throws InvalidOperationException if any of these seven packets is null, so
			// the source must have received each of them before a snapshot is built.
			PacketCarSetupData = source.PacketCarSetupData.Value;
			PacketMotionData = source.PacketMotionData.Value;
			PacketSessionData = source.PacketSessionData.Value;
			PacketParticipantsData = source.PacketParticipantsData.Value;
			PacketCarTelemetryData = source.PacketCarTelemetryData.Value;
			PacketCarStatusData = source.PacketCarStatusData.Value;
			PacketLapData = source.PacketLapData.Value;
			// The dictionary is shared with the source, so session history the reader stores later
			// shows through this snapshot.
			PacketSessionHistoryData = source.PacketSessionHistoryData;

			var playerIndex = PacketCarSetupData.m_header.m_playerCarIndex;

			// While spectating, every per-car lookup below follows the spectated car instead of
			// the player's.
			if (PacketSessionData.m_isSpectating > 0)
			{
				playerIndex = PacketSessionData.m_spectatorCarIndex;
			}

			// Lobby data is optional; without it PlayerLobbyInfoData keeps its default value.
			if (source.PacketLobbyInfoData != null)
			{
				PacketLobbyInfoData = source.PacketLobbyInfoData.Value;
				PlayerLobbyInfoData = PacketLobbyInfoData.m_lobbyPlayers[playerIndex];
			}

			if (source.PacketFinalClassificationData != null)
			{
				PacketFinalClassificationData = source.PacketFinalClassificationData.Value;
			}

			PlayerCarSetup = PacketCarSetupData.m_carSetups[playerIndex];
			PlayerLapData = PacketLapData.m_lapData[playerIndex];
			PlayerParticipantData = PacketParticipantsData.m_participants[playerIndex];
			PlayerCarTelemetryData = PacketCarTelemetryData.m_carTelemetryData[playerIndex];
			PlayerCarStatusData = PacketCarStatusData.m_carStatusData[playerIndex];
			PlayerMotionData = PacketMotionData.m_carMotionData[playerIndex];
			PacketCarDamageData = source.PacketCarDamageData;

			// Without a car array, a CarDamageData with every field zero is built from a zeroed
			// buffer of the type's marshalled size, so the field is set in both cases.
			if (PacketCarDamageData.m_carDamageData != null)
			{
				PlayerCarDamageData = PacketCarDamageData.m_carDamageData[playerIndex];
			} else
			{
				PlayerCarDamageData = PacketUtilities.ConvertToPacket<CarDamageData>(new byte[System.Runtime.InteropServices.Marshal.SizeOf(typeof(CarDamageData))]);
			}

			// A car with no session history entry yet gets the default value of
			// PacketSessionHistoryData.
			PlayerLapHistoryData = PacketSessionHistoryData.GetValueOrDefault(playerIndex);


		}

		/// <summary>
		/// The packet-level motion data is exposed under the name PlayerMotionData.
		/// </summary>
		[ExposeName("PlayerMotionData")]
		public PacketMotionData PacketMotionData;
		[DoNotExpose]
		public PacketLapData PacketLapData;
		[DoNotExpose]
		public PacketLobbyInfoData PacketLobbyInfoData;
		[DoNotExpose]
		public PacketParticipantsData PacketParticipantsData;
		public PacketCarTelemetryData PacketCarTelemetryData;
		[DoNotExpose]
		public PacketCarStatusData PacketCarStatusData;
		public PacketCarDamageData PacketCarDamageData;
		public PacketSessionData PacketSessionData;
		[DoNotExpose]
		public PacketCarSetupData PacketCarSetupData;
		public PacketSessionHistoryData PlayerLapHistoryData;
		public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();

		/// <summary>
		/// Assigned only in the copying constructor, and only when the source holds final
		/// classification data.
		/// </summary>
		public PacketFinalClassificationData PacketFinalClassificationData { get; }


		public LapData PlayerLapData;
		public ParticipantData PlayerParticipantData;
		public CarTelemetryData PlayerCarTelemetryData;
		public CarStatusData PlayerCarStatusData;
		public CarMotionData PlayerMotionData;
		public CarSetupData PlayerCarSetup;
		public LobbyInfoData PlayerLobbyInfoData;
		public CarDamageData PlayerCarDamageData;

		/// <summary>
		/// Each wheel accessor indexes the packet-level arrays of PacketMotionData by
		/// MotionDataWheelOrder, not PlayerMotionData.
		/// </summary>
		[DoNotExpose]
		public float sSuspensionVelocityRearLeft => PacketMotionData.m_suspensionVelocity[(int)MotionDataWheelOrder.RearLeft];
		[DoNotExpose]
		public float sSuspensionVelocityRearRight => PacketMotionData.m_suspensionVelocity[(int)MotionDataWheelOrder.RearRight];
		[DoNotExpose]
		public float sSuspensionVelocityFrontLeft => PacketMotionData.m_suspensionVelocity[(int)MotionDataWheelOrder.FrontLeft];
		[DoNotExpose]
		public float sSuspensionVelocityFrontRight => PacketMotionData.m_suspensionVelocity[(int)MotionDataWheelOrder.FrontRight];
		[DoNotExpose]
		public float sWheelSpeedRearLeft => PacketMotionData.m_wheelSpeed[(int)MotionDataWheelOrder.RearLeft];
		[DoNotExpose]
		public float sWheelSpeedRearRight => PacketMotionData.m_wheelSpeed[(int)MotionDataWheelOrder.RearRight];
		[DoNotExpose]
		public float sWheelSpeedFrontLeft => PacketMotionData.m_wheelSpeed[(int)MotionDataWheelOrder.FrontLeft];
		[DoNotExpose]
		public float sWheelSpeedFrontRight => PacketMotionData.m_wheelSpeed[(int)MotionDataWheelOrder.FrontRight];
		/// <summary>
		/// Nothing in this class assigns IsF1Gearing.
		/// </summary>
		[DoNotExpose]
		public bool IsF1Gearing { get; set; }
		/// <summary>
		/// Read from the motion packet's local velocity fields on every access.
		/// </summary>
		[DoNotExpose]
		public float cmWorldSpeedX => PacketMotionData.m_localVelocityX;
		[DoNotExpose]
		public float cmWorldSpeedY => PacketMotionData.m_localVelocityY;
		[DoNotExpose]
		public float cmWorldSpeedZ => PacketMotionData.m_localVelocityZ;


	}
}
