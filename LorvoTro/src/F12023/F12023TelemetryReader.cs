/*
 * Decodes F1 2023 UDP telemetry packets into the shared LatestData container, one packet per
 * FetchData call. FetchData first runs CheckFormat on the header's format field, and only packets
 * that report 2023 are decoded. Each decoded packet replaces the stored struct of its type and
 * stamps a local receive time. Event packets are also turned into typed event records and appended
 * to EventHistory under its lock, while a session-start event clears LatestData and button events
 * only update the last button status. Per-car session history and tyre set packets go into
 * dictionaries keyed by car index.
 */
using LorvoTro.F12023.Packets;
using GameReaderCommon;
using System;
using System.Collections.Concurrent;
using System.Linq;
using static SimHub.Logging;

namespace LorvoTro.F12023
{
    public class F12023TelemetryReader : F1XXXXTelemetryReaderBase<F12023TelemetryContainer, PacketHeader>, IUDPForward
    {

        /// <summary>
        /// The port defaults to 20777 and is handed straight to the base constructor; nothing else
        /// is set up here.
        /// </summary>
        public F12023TelemetryReader(int port = 20777) : base(port)
        {
        }


        /// <summary>
        /// Builds the code by casting each element of m_eventStringCode to a char, so the string is
        /// as long as the array; for example, elements for F, T, L and P give "FTLP", which the
        /// switch below compares against.
        /// </summary>
        private string GetCode(PacketEventData eventData)
        {
            var eventCodes = eventData.m_eventStringCode.Select(i => (char)i).ToArray();
            return new string(eventCodes);
        }

        protected override bool FetchData(byte[] receiveBytes, PacketHeader header)
        {
            // The id is cast without a range check; an id that matches no case below falls through
            // the switch untouched, yet FetchData still returns true.
            var packetType = (PacketType)header.m_packetId;

            // Packets of any other format are dropped with false before any field of LatestData is
            // touched.
            if (CheckFormat(header.m_packetFormat, 2023))
            {

                switch (packetType)
                {
                    case PacketType.Event:
                        LatestData.PacketEventData = receiveBytes.ConvertToPacket<PacketEventData>();
                        LatestData.PacketEventDataReceived = DateTime.Now;
                        var code = GetCode(LatestData.PacketEventData.Value);

                        // A session-start event wipes all stored data and returns false, so it is
                        // neither recorded in EventHistory nor reported as accepted.
                        if (GetCode(LatestData.PacketEventData.Value) == "SSTA")
                        {
                            ResetLatestData();
                            return false;
                        }

                        // Stays null for DRSE, DRSD, RDFL and any code not listed, and those then
                        // get a bare EventData record after the switch.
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
                            case "OVTK":
                                eventData = ConvertEventData<EventOvertake>(receiveBytes);
                                break;
                            case "DRSE":
                                // DRS and red-flag codes are kept as state on LatestData and are
                                // also logged as bare events.
                                LatestData.RaceControlDRSEnabled = true;
                                break;
                            case "DRSD":
                                LatestData.RaceControlDRSEnabled = false;
                                break;
                            case "RDFL":
                                LatestData.RedFlagShown = true;
                                break;
                            // Start lights copy their light count into LatestData and clear
                            // RedFlagShown, so a red flag set by RDFL stays set here until the
                            // next start-lights event.
                            case "STLG":
                                eventData = ConvertEventData<EventStartLIghts>(receiveBytes);
                                // The as-cast expects ConvertEventData<T> to return an
                                // EventData<T, PacketHeader>; any other type would give null here
                                // and .Data would throw.
                                LatestData.StartLights = (eventData as EventData<EventStartLIghts, PacketHeader>).Data.numLights;
                                LatestData.RedFlagShown = false;
                                break;
                            case "SPTP":
                                eventData = ConvertEventData<EventSpeedTrap>(receiveBytes);
                                break;
                            // Button events update the last button status and return false before
                            // the history step, so they are never added to EventHistory.
                            case "BUTN":
                                eventData = ConvertEventData<EventButtons>(receiveBytes);
                                SetLastButtonStatus((eventData as EventData<EventButtons, PacketHeader>).Data.buttonStatus);
                                return false;
                        }

                        if (eventData == null)
                        {
                            eventData = new EventData<PacketHeader>();
                        }
                        // Every recorded event, typed or bare, gets its code and the event
                        // packet's header; the code is also the key F23AbstractEventDataConverter
                        // uses to pick a concrete type when reading JSON.
                        eventData.m_eventStringCode = code;
                        eventData.Header = LatestData.PacketEventData.Value.m_header;

                        // Appends under a lock on the list itself, so other code that enumerates
                        // EventHistory must take the same lock to avoid seeing it mid-change.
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
                        // Session history arrives as one packet per car, and each replaces the
                        // entry for its m_carIdx, so the dictionary holds at most one packet per
                        // car: the latest.
                        var data = receiveBytes.ConvertToPacket<PacketSessionHistoryData>();
                        lock (LatestData.PacketTyreSetsData)
                        {
                            lock (LatestData.PacketSessionHistoryData)
                            {
                                LatestData.PacketSessionHistoryData[data.m_carIdx] = data;
                            }
                        }

                        LatestData.PacketSessionHistoryDataReceived = DateTime.Now;

                        break;
                    case PacketType.TyreSets:
                        // Tyre sets are also per car and keyed by m_carIdx, but the single receive
                        // time below is shared by all cars, so it records when any car's sets last
                        // arrived.
                        var tyreSetsData = receiveBytes.ConvertToPacket<PacketTyreSetsData>();
                        lock (LatestData.PacketTyreSetsData)
                        {
                            LatestData.PacketTyreSetsData[tyreSetsData.m_carIdx] = tyreSetsData;
                        }

                        LatestData.PacketTyreSetsDataReceived = DateTime.Now;

                        break;
                    case PacketType.MotionEx:
                        LatestData.PacketMotionExData = receiveBytes.ConvertToPacket<PacketMotionExData>();
                        LatestData.PacketMotionExDataReceived = DateTime.Now;
                        break;
                }

                // Reached for every 2023 packet that was not a session-start or button event,
                // including packet types with no case.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Latches true on the first mismatch and is never cleared in this class.
        /// </summary>
        bool wrongFormat = false;
        /// <summary>
        /// Returns whether format equals expected and logs only the first mismatch; for example, a
        /// stream of 2022 packets logs one error and is then dropped silently.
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
