/*
 * Holds the latest packet of each type and when it arrived, and IsComplete judges from those times
 * and the pause flag whether the data is fresh enough to use.
 */
using System;
using System.Collections.Generic;

namespace LorvoTro.F12021.Packets
{
	public class F12021TelemetryContainer : ICMFIXXXTelemetryContainer
	{

		public List<EventData> EventHistory { get; } = new List<EventData>();
		public PacketCarDamageData PacketCarDamageData;
		public PacketCarSetupData? PacketCarSetupData;
		public PacketMotionData? PacketMotionData;
		public PacketSessionData? PacketSessionData;
		public PacketLapData? PacketLapData;
		/// <summary>
		/// Keyed by car index, one entry per car that has sent session history.
		/// </summary>
		public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();
		public PacketEventData? PacketEventData;
		public PacketParticipantsData? PacketParticipantsData;
		public PacketCarTelemetryData? PacketCarTelemetryData;
		public PacketCarStatusData? PacketCarStatusData;
		public PacketLobbyInfoData? PacketLobbyInfoData;
		public PacketFinalClassificationData? PacketFinalClassificationData;

		/// <summary>
		/// Falls back to 255 while no car telemetry packet is stored.
		/// </summary>
		public int SecondaryPlayerCarIndex => PacketCarTelemetryData?.m_header.m_secondaryPlayerCarIndex ?? 255;


		/// <summary>
		/// Timestamps stay at DateTime.MinValue until their packet arrives, so they fail the
		/// freshness check.
		/// </summary>
		public DateTime PacketCarSetupDataReceived;
		public DateTime PacketMotionDataReceived;
		public DateTime PacketSessionDataReceived;
		public DateTime PacketLapDataReceived;
		public DateTime PacketLobbyInfoDataReceived;
		public DateTime PacketEventDataReceived;

		public DateTime PacketParticipantsDataReceived;
		public DateTime PacketCarTelemetryDataReceived;
		public DateTime PacketCarStatusDataReceived;
		public DateTime PacketFinalClassificationReceived;
		public DateTime PacketCarDamageDataReceived;
		public DateTime PacketSessionHistoryDataReceived;

		/// <summary>
		/// Set once IsComplete sees fresh data; never cleared in this instance.
		/// </summary>
		bool HasBeenValid;


		public bool IsComplete()
		{
			// Only seven packet types must be newer than 120 seconds; lobby, event, final
			// classification, damage and session history are not checked.
			var backIn = DateTime.Now.AddSeconds(-120);
			var cur = PacketCarSetupDataReceived > backIn &&
				PacketMotionDataReceived > backIn &&
				PacketSessionDataReceived > backIn &&
				PacketLapDataReceived > backIn &&
				PacketParticipantsDataReceived > backIn &&
				PacketCarTelemetryDataReceived > backIn &&
				PacketCarStatusDataReceived > backIn;

			HasBeenValid = cur || HasBeenValid;

			// Once data has been fresh, a paused game keeps this true after packets stop: paused
			// five minutes, cur is false but the result is true.
			if (HasBeenValid && PacketSessionData.Value.m_gamePaused > 0)
			{
				return true;
			}

			return cur;
		}

	}
}
