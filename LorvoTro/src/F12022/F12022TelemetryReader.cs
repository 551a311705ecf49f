/*
 * Takes raw F1 2022 UDP packet bytes with their parsed header, checks the header's format number,
 * and stores each decoded packet in LatestData together with the time it arrived. Event packets
 * are decoded further by their four-character code into typed event records, which are appended to
 * a locked history. Button events are the exception: they only update the last button status.
 * Session history is kept per car in a locked dictionary. The return value of FetchData reports
 * whether the packet was accepted; wrong-format, SSTA and button packets return false.
 */
using LorvoTro.F12022.Packets;
using GameReaderCommon;
using static SimHub.Logging;
using System;
using System.Linq;

namespace LorvoTro.F12022
{
    public class F12022TelemetryReader : F1XXXXTelemetryReaderBase<F12022TelemetryContainer, PacketHeader>, IUDPForward
    {
        /// <summary>
        /// Set on the first format mismatch so the error is logged once for the life of this
        /// reader; nothing in this class clears it.
        /// </summary>
        private bool wrongFormat = false;

        /// <summary>
        /// The port defaults to 20777 and is passed straight to the base reader.
        /// </summary>
        public F12022TelemetryReader(int port = 20777) : base(port)
        {
        }

        /// <summary>
        /// Turns each byte of the event code into a char, so the bytes for F, T, L, P give the
        /// string "FTLP" that FetchData compares against.
        /// </summary>
        private string GetCode(PacketEventData eventData)
        {
            return new string(eventData.m_eventStringCode.Select(i => (char)i).ToArray());
        }

        /// <summary>
        /// Returns true once the format matches, including for packet types with no case, which are
        /// skipped without storing anything; returns false on a format mismatch, an SSTA event or a
        /// button event.
        /// </summary>
        protected override bool FetchData(byte[] receiveBytes, PacketHeader header)
        {
            var packetType = (PacketType)header.m_packetId;


            if (CheckFormat(header.m_packetFormat, 2022))
            {
                switch (packetType)
                {
                    case PacketType.Event:
                        LatestData.PacketEventData = receiveBytes.ConvertToPacket<PacketEventData>();
                        LatestData.PacketEventDataReceived = DateTime.Now;
                        var code = GetCode(LatestData.PacketEventData.Value);
                        // An SSTA event wipes everything collected so far through ResetLatestData,
                        // and the method returns before the event itself could be added to the
                        // history.
                        if (GetCode(LatestData.PacketEventData.Value) == "SSTA")
                        {
                            // ignore all data
                            ResetLatestData();
                            return false;
                        }
                        EventData<PacketHeader> eventData = null;
                        // Codes with a typed payload are converted into their matching event
                        // class; any other code leaves eventData null, and the line after this
                        // switch falls back to a plain record holding only the code and header.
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
                            case "BUTN":
                                // Button events only refresh the last button state and then return
                                // false, so they never reach EventHistory.
                                var buttonEvent = ConvertEventData<EventButtons>(receiveBytes);
                                SetLastButtonStatus((buttonEvent as EventData<EventButtons, PacketHeader>).Data.m_buttonStatus);
                                return false;
                        }
                        eventData = eventData ?? new EventData<PacketHeader>();
                        eventData.m_eventStringCode = code;
                        eventData.Header = LatestData.PacketEventData.Value.m_header;
                        // Adding under a lock on the list itself lets code that locks the same
                        // object while copying it see a consistent list while packets keep
                        // arriving.
                        lock (LatestData.EventHistory)
                        {
                            LatestData.EventHistory.Add(eventData);
                        }
                        break;
                    case PacketType.CarSetups:
                        LatestData.PacketCarSetupData = receiveBytes.ConvertToPacket<PacketCarSetupData>();
                        LatestData.PacketCarSetupDataReceived = DateTime.Now;
                        break;
                    case PacketType.Motion:
                        LatestData.PacketMotionData = receiveBytes.ConvertToPacket<PacketMotionData>();
                        LatestData.PacketMotionDataReceived = DateTime.Now;
                        break;
                    case PacketType.Session:
                        LatestData.PacketSessionData = receiveBytes.ConvertToPacket<PacketSessionData>();
                        LatestData.PacketSessionDataReceived = DateTime.Now;
                        break;
                    case PacketType.LapData:
                        LatestData.PacketLapData = receiveBytes.ConvertToPacket<PacketLapData>();
                        LatestData.PacketLapDataReceived = DateTime.Now;
                        break;
                    case PacketType.Participants:
                        LatestData.PacketParticipantsData = receiveBytes.ConvertToPacket<PacketParticipantsData>();
                        LatestData.PacketParticipantsDataReceived = DateTime.Now;
                        break;
                    case PacketType.CarTelemetry:
                        LatestData.PacketCarTelemetryData = receiveBytes.ConvertToPacket<PacketCarTelemetryData>();
                        LatestData.PacketCarTelemetryDataReceived = DateTime.Now;
                        break;
                    case PacketType.CarStatus:
                        LatestData.PacketCarStatusData = receiveBytes.ConvertToPacket<PacketCarStatusData>();
                        LatestData.PacketCarStatusDataReceived = DateTime.Now;
                        break;
                    case PacketType.FinalClassification:
                        LatestData.PacketFinalClassificationData = receiveBytes.ConvertToPacket<PacketFinalClassificationData>();
                        LatestData.PacketFinalClassificationReceived = DateTime.Now;
                        break;
                    case PacketType.LobbyInfo:
                        LatestData.PacketLobbyInfoData = receiveBytes.ConvertToPacket<PacketLobbyInfoData>();
                        LatestData.PacketLobbyInfoDataReceived = DateTime.Now;
                        break;
                    case PacketType.CarDamage:
                        LatestData.PacketCarDamageData = receiveBytes.ConvertToPacket<PacketCarDamageData>();
                        LatestData.PacketCarDamageDataReceived = DateTime.Now;
                        break;
                    case PacketType.SessionHistory:
                        // Each car sends its own history packet, so results are keyed by m_carIdx
                        // and a newer packet for the same car replaces the older one; a single
                        // timestamp covers all cars.
                        var sessionHistory = receiveBytes.ConvertToPacket<PacketSessionHistoryData>();
                        lock (LatestData.PacketSessionHistoryData)
                        {
                            LatestData.PacketSessionHistoryData[sessionHistory.m_carIdx] = sessionHistory;
                        }
                        LatestData.PacketSessionHistoryDataReceived = DateTime.Now;
                        break;

                }

                return true;
            }
            return false;

        }
        /// <summary>
        /// Example: a 2023 packet checked against 2022 logs the error and sets wrongFormat on the
        /// first call; later mismatches return false without logging.
        /// </summary>
        private bool CheckFormat(int format, int expected)
        {
            if (format != expected)
            {
                if (!wrongFormat)
                {
                    wrongFormat = true;
                    Current.Error($"Received wrong telemetry format : {format} (expected {expected})");
                }
                return false;
            }

            return true;
        }
    }
}
