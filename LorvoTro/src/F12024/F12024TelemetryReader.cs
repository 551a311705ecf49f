/*
 * Decodes F1 24 UDP datagrams into the LatestData container. FetchData first rejects packets whose
 * format is not 2024, then switches on the packet id. Most packet kinds overwrite the stored value
 * and stamp DateTime.UtcNow. Events are decoded by their four-character code: some set
 * race-control flags, and most are appended to EventHistory. Session packets are checked for
 * validity before they replace earlier data. Session history and tyre set packets are stored per
 * car under locks. The method returns false for a wrong format, an SSTA event or a BUTN event, and
 * true otherwise.
 */
using LorvoTro.F12024.Packets;
using GameReaderCommon;
using static SimHub.Logging;
using System;
using System.Linq;

namespace LorvoTro.F12024
{
    public class F12024TelemetryReader : F1XXXXTelemetryReaderBase<F12024TelemetryContainer, PacketHeader>, IUDPForward
    {
        /// <summary>
        /// Port 20777 is the default when none is given, and it is passed to the base reader.
        /// </summary>
        public F12024TelemetryReader(int port = 20777) : base(port)
        {
        }

        /// <summary>
        /// Turns the event code bytes into a string one byte per char, giving values such as "SSTA"
        /// that the switch below compares against.
        /// </summary>
        private string GetCode(PacketEventData eventData)
        {
            return new string(eventData.m_eventStringCode.Select(i => (char)i).ToArray());
        }

        protected override bool FetchData(byte[] receiveBytes, PacketHeader header)
        {
            var packetType = (PacketType)header.m_packetId;

            // A wrong format drops the packet. CheckFormat logs only the first occurrence.
            if (!CheckFormat(header.m_packetFormat, 2024)) return false;

            switch (packetType)
            {
                case PacketType.Event:
                    // The raw event packet and its timestamp are stored before the code is
                    // inspected, so even SSTA and BUTN events update them.
                    LatestData.PacketEventData = receiveBytes.ConvertToPacket<PacketEventData>();
                    LatestData.PacketEventDataReceived = DateTime.UtcNow;
                    var eventType = GetCode(LatestData.PacketEventData.Value);

                    // An SSTA event resets the stored data and clears wasInvalidData, so the next
                    // invalid session packet is logged again. It returns false before the event
                    // reaches EventHistory.
                    if (GetCode(LatestData.PacketEventData.Value) == "SSTA")
                    {
                        Current.Info("F1 24 session reset packet");
                        ResetLatestData();
                        wasInvalidData = false;
                        return false;
                    }

                    // Stays null for DRSE, DRSD, RDFL and any code not listed, which then get a
                    // plain record at the ?? step below.
                    EventData<PacketHeader> eventData = null;

                    switch (eventType)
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
                        case "COLL":
                            eventData = ConvertEventData<EventCollision>(receiveBytes);
                            break;
                        case "SCAR":
                            eventData = ConvertEventData<EventSafetyCar>(receiveBytes);
                            // Also keeps the safety car payload on the container, so the latest
                            // one is readable without searching the history.
                            LatestData.LastSafetyCarEvent = ((EventData<EventSafetyCar, PacketHeader>)eventData).Data;
                            break;
                        case "DRSE":
                            LatestData.RaceControlDRSEnabled = true;
                            break;
                        case "DRSD":
                            LatestData.RaceControlDRSEnabled = false;
                            break;
                        case "RDFL":
                            LatestData.RedFlagShown = true;
                            break;
                        case "STLG":
                            eventData = ConvertEventData<EventStartLIghts>(receiveBytes);
                            // The start lights count comes from the payload. RedFlagShown is
                            // cleared here, the only place in this reader that clears it after
                            // RDFL sets it.
                            LatestData.StartLights = ((EventData<EventStartLIghts, PacketHeader>)eventData).Data.numLights;
                            LatestData.RedFlagShown = false;
                            break;
                        case "SPTP":
                            eventData = ConvertEventData<EventSpeedTrap>(receiveBytes);
                            break;
                        case "BUTN":
                            eventData = ConvertEventData<EventButtons>(receiveBytes);
                            // Button events update the button status only. The early return keeps
                            // them out of EventHistory.
                            SetLastButtonStatus((eventData as EventData<EventButtons, PacketHeader>).Data.buttonStatus);
                            return false;
                    }

                    // Codes without a typed payload still get recorded, with just their code and
                    // header.
                    eventData = eventData ?? new EventData<PacketHeader>();
                    eventData.m_eventStringCode = eventType;
                    eventData.Header = LatestData.PacketEventData.Value.m_header;
                    // EventHistory is locked while adding so readers that take the same lock never
                    // see it mid-change.
                    lock (LatestData.EventHistory) LatestData.EventHistory.Add(eventData);
                    break;

                case PacketType.CarSetups:
                    LatestData.PacketCarSetupData = receiveBytes.ConvertToPacket<PacketCarSetupData>();
                    LatestData.PacketCarSetupDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.Motion:
                    LatestData.PacketMotionData = receiveBytes.ConvertToPacket<PacketMotionData>();
                    LatestData.PacketMotionDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.Session:
                    // A session packet counts as valid only when both m_trackLength and
                    // m_sessionDuration are above zero.
                    var sessionData = receiveBytes.ConvertToPacket<PacketSessionData>();
                    if (sessionData.m_trackLength > 0 && sessionData.m_sessionDuration > 0)
                    {
                        LatestData.PacketSessionData = sessionData;
                        // wasInvalidData starts true, so the first valid session packet also logs
                        // this message.
                        if (wasInvalidData) Current.Error("F124 Telemetry bug : Started receiving valid F124 session data");
                        wasInvalidData = false;
                    }
                    else
                    {
                        // Logs once per switch to invalid data. For example, with a valid packet
                        // already stored, a packet with m_trackLength 0 is logged and then
                        // dropped, and later invalid ones are dropped silently.
                        if (!wasInvalidData) Current.Error("F124 Telemetry bug : Started receiving invalid F124 session data received, " + (LatestData.PacketSessionData.HasValue ? "Keeping previous valid data" : "No previous valid data is available, session informations will be degraded"));
                        // With nothing stored yet, the invalid packet is kept anyway so session
                        // data exists, with degraded values.
                        if (!LatestData.PacketSessionData.HasValue) LatestData.PacketSessionData = sessionData;
                        wasInvalidData = true;
                    }
                    // The timestamp refreshes even when an invalid packet was dropped and the
                    // earlier data kept, so IsComplete-style checks still see session data as
                    // fresh.
                    if (LatestData.PacketSessionData.HasValue) LatestData.PacketSessionDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.LapData:
                    LatestData.PacketLapData = receiveBytes.ConvertToPacket<PacketLapData>();
                    LatestData.PacketLapDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.Participants:
                    LatestData.PacketParticipantsData = receiveBytes.ConvertToPacket<PacketParticipantsData>();
                    LatestData.PacketParticipantsDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.CarTelemetry:
                    LatestData.PacketCarTelemetryData = receiveBytes.ConvertToPacket<PacketCarTelemetryData>();
                    LatestData.PacketCarTelemetryDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.CarStatus:
                    LatestData.PacketCarStatusData = receiveBytes.ConvertToPacket<PacketCarStatusData>();
                    LatestData.PacketCarStatusDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.FinalClassification:
                    LatestData.PacketFinalClassificationData = receiveBytes.ConvertToPacket<PacketFinalClassificationData>();
                    LatestData.PacketFinalClassificationReceived = DateTime.UtcNow;
                    break;
                case PacketType.LobbyInfo:
                    LatestData.PacketLobbyInfoData = receiveBytes.ConvertToPacket<PacketLobbyInfoData>();
                    LatestData.PacketLobbyInfoDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.CarDamage:
                    LatestData.PacketCarDamageData = receiveBytes.ConvertToPacket<PacketCarDamageData>();
                    LatestData.PacketCarDamageDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.SessionHistory:
                    var history = receiveBytes.ConvertToPacket<PacketSessionHistoryData>();

                    // The history write holds the tyre set lock as well as its own, so it never
                    // runs at the same time as the TyreSets write below. Any code that takes both
                    // locks in this order avoids deadlocking against this path.
                    lock (LatestData.PacketTyreSetsData)
                    {
                        lock (LatestData.PacketSessionHistoryData)
                        {
                            // Stored per m_carIdx, so a newer packet for the same car replaces the
                            // older one.
                            LatestData.PacketSessionHistoryData[history.m_carIdx] = history;
                        }
                    }
                    LatestData.PacketSessionHistoryDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.TyreSets:
                    var tyreSets = receiveBytes.ConvertToPacket<PacketTyreSetsData>();
                    lock (LatestData.PacketTyreSetsData)
                    {
                        // One entry per car index, replaced by each newer packet for that car.
                        LatestData.PacketTyreSetsData[tyreSets.m_carIdx] = tyreSets;
                    }
                    LatestData.PacketTyreSetsDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.MotionEx:
                    LatestData.PacketMotionExData = receiveBytes.ConvertToPacket<PacketMotionExData>();
                    LatestData.PacketMotionExDataReceived = DateTime.UtcNow;
                    break;
                case PacketType.TimeTrial:
                    LatestData.PacketTimeTrialData = receiveBytes.ConvertToPacket<PacketTimeTrialData>();
                    LatestData.PacketTimeTrialDataReceived = DateTime.UtcNow;
                    break;
            }
            // Packet ids not matched above fall through here and also return true.
            return true;
        }

        /// <summary>
        /// Once set, this flag suppresses further wrong-format logs; nothing shown resets it.
        /// </summary>
        bool wrongFormat = false;
        /// <summary>
        /// Tracks whether the last session packet was invalid, so each change between valid and
        /// invalid is logged only once.
        /// </summary>
        bool wasInvalidData = true;

        /// <summary>
        /// Returns whether the format matches. For example, format 2023 against expected 2024 logs
        /// an error the first time and returns false every time.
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
