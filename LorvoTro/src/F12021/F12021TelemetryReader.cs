/*
 * Decodes incoming UDP telemetry datagrams in the 2021 packet format and stores each decoded
 * packet, with its arrival time, in LatestData, the shared F12021TelemetryContainer. FetchData
 * receives the raw bytes and the already-parsed header. It drops any other format through
 * CheckFormat, then switches on the packet id. Event packets get extra handling: GetCode reads
 * their four-character code, SSTA resets the stored data, BUTN updates the button state, and other
 * codes are appended to EventHistory. FetchData returns false for a rejected format, SSTA and
 * BUTN, and true otherwise.
 */
using LorvoTro.F12021.Packets;
using GameReaderCommon;
using static SimHub.Logging;
using System;
using System.Linq;

namespace LorvoTro.F12021
{
	public class F12021TelemetryReader : F1XXXXTelemetryReaderBase<F12021TelemetryContainer, PacketHeader>, IUDPForward
	{
		/// <summary>
		/// Latches after the first mismatched format so the error is logged only once per reader
		/// instance; nothing here clears it.
		/// </summary>
		bool wrongFormat = false;

		/// <summary>
		/// Passes the port, 20777 by default, to the base constructor.
		/// </summary>
		public F12021TelemetryReader(int port = 20777) : base(port)
		{
		}


		/// <summary>
		/// Casts each element of the code array to a char, so the values 70, 84, 76, 80 become the
		/// string FTLP matched below.
		/// </summary>
		string GetCode(PacketEventData eventData)
		{
			return new string(eventData.m_eventStringCode.Select(i => (char)i).ToArray());
		}

		protected override bool FetchData(byte[] receiveBytes, PacketHeader header)
		{
			var type = (PacketType)header.m_packetId;

			// Packets of any other format are dropped before conversion, and LatestData is left
			// untouched.
			if (!CheckFormat(header.m_packetFormat, 2021))
			{
				return false;
			}


			switch (type)
			{
				case PacketType.Event:
					// The raw event packet and its time are stored before the code is checked, so
					// SSTA and BUTN packets also update PacketEventData.
					LatestData.PacketEventData = PacketUtilities.ConvertToPacket<PacketEventData>(receiveBytes);
					LatestData.PacketEventDataReceived = DateTime.Now;
					var eventCode = GetCode(LatestData.PacketEventData.Value);

					if (GetCode(LatestData.PacketEventData.Value) == "SSTA")
					{
						// An SSTA event clears the stored data through ResetLatestData and is not
						// added to EventHistory.
						ResetLatestData();
						return false;
					}

					EventData<PacketHeader> newEvent = null;

					// Codes with a typed payload are converted to their specific event type; any
					// other code leaves newEvent null.
					switch (eventCode)
					{

						case "FTLP":
							newEvent = ConvertEventData<EventFastestLap>(receiveBytes);
							break;

						case "RTMT":
							newEvent = ConvertEventData<EventRetirement>(receiveBytes);
							break;

						case "TMPT":
							newEvent = ConvertEventData<EventTeamMateInPits>(receiveBytes);
							break;

						case "RCWN":
							newEvent = ConvertEventData<EventRaceWinner>(receiveBytes);
							break;

						case "PENA":
							newEvent = ConvertEventData<EventPenalty>(receiveBytes);
							break;

						case "SPTP":
							newEvent = ConvertEventData<EventSpeedTrap>(receiveBytes);
							break;

						case "BUTN":
							// Button events only update the button status and stay out of
							// EventHistory; the cast expects ConvertEventData to yield an
							// EventData<EventButtons, PacketHeader>.
							var eventButtons = ConvertEventData<EventButtons>(receiveBytes);
							SetLastButtonStatus((eventButtons as EventData<EventButtons, PacketHeader>).Data.m_buttonStatus);
							return false;
					};

					// Unrecognised codes are still recorded, as a plain EventData carrying just
					// the code and header.
					if (newEvent == null)
					{
						newEvent = new EventData<PacketHeader>();

					}
					newEvent.m_eventStringCode = eventCode;
					newEvent.Header = LatestData.PacketEventData.Value.m_header;
					// EventHistory grows by one entry per recorded event; nothing here trims it.
					LatestData.EventHistory.Add(newEvent);
					break;

				case PacketType.CarSetups:
					LatestData.PacketCarSetupData = PacketUtilities.ConvertToPacket<PacketCarSetupData>(receiveBytes);
					LatestData.PacketCarSetupDataReceived = DateTime.Now;
					break;

				case PacketType.Motion:
					LatestData.PacketMotionData = PacketUtilities.ConvertToPacket<PacketMotionData>(receiveBytes);
					LatestData.PacketMotionDataReceived = DateTime.Now;
					break;

				case PacketType.Session:
					LatestData.PacketSessionData = PacketUtilities.ConvertToPacket<PacketSessionData>(receiveBytes);
					LatestData.PacketSessionDataReceived = DateTime.Now;
					break;

				case PacketType.LapData:
					LatestData.PacketLapData = PacketUtilities.ConvertToPacket<PacketLapData>(receiveBytes);
					LatestData.PacketLapDataReceived = DateTime.Now;
					break;

				case PacketType.Participants:
					LatestData.PacketParticipantsData = PacketUtilities.ConvertToPacket<PacketParticipantsData>(receiveBytes);
					LatestData.PacketParticipantsDataReceived = DateTime.Now;
					break;

				case PacketType.CarTelemetry:
					LatestData.PacketCarTelemetryData = PacketUtilities.ConvertToPacket<PacketCarTelemetryData>(receiveBytes);
					LatestData.PacketCarTelemetryDataReceived = DateTime.Now;
					break;

				case PacketType.CarStatus:
					LatestData.PacketCarStatusData = PacketUtilities.ConvertToPacket<PacketCarStatusData>(receiveBytes);
					LatestData.PacketCarStatusDataReceived = DateTime.Now;
					break;

				case PacketType.FinalClassification:
					LatestData.PacketFinalClassificationData = PacketUtilities.ConvertToPacket<PacketFinalClassificationData>(receiveBytes);
					LatestData.PacketFinalClassificationReceived = DateTime.Now;
					break;

				case PacketType.LobbyInfo:
					LatestData.PacketLobbyInfoData = PacketUtilities.ConvertToPacket<PacketLobbyInfoData>(receiveBytes);
					LatestData.PacketLobbyInfoDataReceived = DateTime.Now;
					break;

				case PacketType.CarDamage:
					LatestData.PacketCarDamageData = PacketUtilities.ConvertToPacket<PacketCarDamageData>(receiveBytes);
					LatestData.PacketCarDamageDataReceived = DateTime.Now;
					break;

				case PacketType.SessionHistory:
					// Each session history packet covers one car, so entries are keyed by m_carIdx
					// and a newer packet for a car replaces the older one.
					var sessionHistorypacket = PacketUtilities.ConvertToPacket<PacketSessionHistoryData>(receiveBytes);
					LatestData.PacketSessionHistoryData[sessionHistorypacket.m_carIdx] = sessionHistorypacket;
					LatestData.PacketSessionHistoryDataReceived = DateTime.Now;
					break;
			}

			return true;
		}


		/// <summary>
		/// Returns whether format equals expected on each call but logs only the first mismatch:
		/// with 2020 against 2021, the first call logs and returns false, and later calls return
		/// false silently.
		/// </summary>
		private bool CheckFormat(int format, int expected)
		{
			if (format != expected && !wrongFormat)
			{
				wrongFormat = true;
				Current.Error($"Received wrong telemetry format : {format} (expected {expected})");
			}

			return format == expected;
		}
	}
}
