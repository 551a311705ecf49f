/*
 * Decodes each UDP payload from the 2020 game by packet id into LatestData and stamps each stored
 * packet with its local receive time. Besides the 2019 set, it also covers the final
 * classification and lobby info packets. Event packets go further: the code string picks a typed
 * event struct for six known codes, and every event other than SSTA is appended to
 * LatestData.EventHistory along with its code and the event packet's header. An SSTA event instead
 * resets LatestData and makes FetchData return false.
 */
using LorvoTro.F12020.Packets;
using GameReaderCommon;
using System;
using System.Linq;

namespace LorvoTro.F12020
{
    public class F12020TelemetryReader : F1XXXXTelemetryReaderBase<F12020TelemetryContainer, PacketHeader>, IUDPForward
    {
        public F12020TelemetryReader(int port = 20777) : base(port) { }

        /// <summary>
        /// Uses the same mapping as the 2019 reader, one char per code element.
        /// </summary>
        private string GetCode(PacketEventData eventData)
        {
            return new string(eventData.m_eventStringCode.Select(i => (char)i).ToArray());
        }
        /// <summary>
        /// Returns false only for SSTA, after the reset. Any other packet returns true, including
        /// ids that have no case.
        /// </summary>
        protected override bool FetchData(byte[] receiveBytes, PacketHeader header)
        {
            PacketType packetId = (PacketType)header.m_packetId;
            switch (packetId)
            {
                case PacketType.Event:
                    LatestData.PacketEventData = PacketUtilities.ConvertToPacket<PacketEventData>(receiveBytes);
                    LatestData.PacketEventDataReceived = DateTime.Now;

                    string code = GetCode(LatestData.PacketEventData.Value);

                    // This check comes before the history step, so the SSTA event itself is never
                    // added to EventHistory by this method.
                    if (GetCode(LatestData.PacketEventData.Value) == "SSTA")
                    {
                        ResetLatestData();
                        return false;
                    }

                    // ConvertEventData, from the base reader, is given the whole payload and the
                    // struct type for the event detail. It is called only for these six codes.
                    EventData<PacketHeader> eventData = null;

                    switch (code)
                    {
                        case "FTLP":
                            eventData = ConvertEventData<EventFastestLap>(receiveBytes);
                            break;
                        case "RTMT":
                            eventData = ConvertEventData<EventRetirement>(receiveBytes);
                            break;
                        case "TMPT":
                            eventData = ConvertEventData<EventTeamMateInPits>(receiveBytes);
                            break;
                        case "RCWN":
                            eventData = ConvertEventData<EventRaceWinner>(receiveBytes);
                            break;
                        case "PENA":
                            eventData = ConvertEventData<EventPenalty>(receiveBytes);
                            break;
                        case "SPTP":
                            eventData = ConvertEventData<EventSpeedTrap>(receiveBytes);
                            break;
                    }

                    // Codes outside the six, or a null result from conversion, fall back to a bare
                    // EventData, so every non-SSTA event adds exactly one history entry. Code and
                    // header are set after conversion, so they apply to both kinds. Example: an
                    // FTLP packet adds an EventFastestLap entry, while an unlisted code adds a
                    // plain entry that carries only the code and header.
                    eventData = eventData ?? new EventData<PacketHeader>();
                    eventData.m_eventStringCode = code;
                    eventData.Header = LatestData.PacketEventData.Value.m_header;
                    LatestData.EventHistory.Add(eventData);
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
                    // Button status is forwarded only from car telemetry packets, after that
                    // packet has been stored.
                    SetLastButtonStatus(LatestData.PacketCarTelemetryData.Value.m_buttonStatus);
                    break;
                case PacketType.CarStatus:
                    LatestData.PacketCarStatusData = PacketUtilities.ConvertToPacket<PacketCarStatusData>(receiveBytes);
                    LatestData.PacketCarStatusDataReceived = DateTime.Now;
                    break;
                // These two packet types are stored and stamped, but IsComplete does not check
                // their receive times.
                case PacketType.FinalClassification:
                    LatestData.PacketFinalClassificationData = PacketUtilities.ConvertToPacket<PacketFinalClassificationData>(receiveBytes);
                    LatestData.PacketFinalClassificationReceived = DateTime.Now;
                    break;
                case PacketType.LobbyInfo:
                    LatestData.PacketLobbyInfoData = PacketUtilities.ConvertToPacket<PacketLobbyInfoData>(receiveBytes);
                    LatestData.PacketLobbyInfoDataReceived = DateTime.Now;
                    break;
            }
            return true;
        }
    }
}
