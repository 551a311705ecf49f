using System;
using System.Linq;
using LorvoTro.F12025.Packets;
using GameReaderCommon;
using static SimHub.Logging;

namespace LorvoTro.F12025
{
    /// <summary>
    /// Decodes UDP telemetry packets of format 2025 into LatestData, keeping only the newest packet
    /// of each kind plus a running event history.
    /// </summary>
    public class F12025TelemetryReader : F1XXXXTelemetryReaderBase<F12025TelemetryContainer, PacketHeader>, IUDPForward
    {
        /// <summary>
        /// Set once the first wrong-format error is logged, so a stream of wrong packets logs only
        /// one error.
        /// </summary>
        private bool wrongFormat;
        /// <summary>
        /// Starts true so the first valid session packet logs the switch to valid data.
        /// </summary>
        private bool wasInvalidData = true;

        public F12025TelemetryReader(int port = 20777) : base(port)
        {
        }

        /// <summary>
        /// Turns the fixed event code bytes into a string, one char per byte, for comparison with
        /// the four-letter event codes.
        /// </summary>
        private string GetCode(PacketEventData eventData)
        {
            return new string(eventData.m_eventStringCode.Select(i => (char)i).ToArray());
        }

        /// <summary>
        /// Returns false when the packet is rejected or consumed without a data update: wrong
        /// format, session start or button status.
        /// </summary>
        protected override bool FetchData(byte[] receiveBytes, PacketHeader header)
        {
            PacketType packetType = (PacketType)header.m_packetId;

            // Checked before any conversion, so a packet of another format never reaches
            // LatestData.
            if (!CheckFormat(header.m_packetFormat, 2025))
            {
                return false;
            }

            switch (packetType)
            {
                case PacketType.Event:
                    LatestData.PacketEventData = PacketUtilities.ConvertToPacket<PacketEventData>(receiveBytes);
                    LatestData.PacketEventDataReceived = DateTime.UtcNow;
                    string code0 = GetCode(LatestData.PacketEventData.Value);
                    // Session start clears all kept packets and is not added to the event history,
                    // since the reset would otherwise leave it as a stale first entry.
                    if (GetCode(LatestData.PacketEventData.Value) == "SSTA")
                    {
                        // session has been reset, reload it.
                        Current.Info("F1 25 session reset packet");
                        ResetLatestData();
                        wasInvalidData = false;
                        return false;
                    }
                    // Codes without a typed payload here, such as DRS enabled or red flag, still
                    // get a plain EventData entry below.
                    EventData<PacketHeader> eventData0 = null;
                    switch (code0)
                    {
                        case "FTLP":
                            eventData0 = ConvertEventData<EventFastestLap>(receiveBytes);
                            break;
                        case "RTMT":
                            eventData0 = ConvertEventData<EventRetirement>(receiveBytes);
                            break;
                        case "TMPT":
                            eventData0 = ConvertEventData<EventTeamMateInPits>(receiveBytes);
                            break;
                        case "RCWN":
                            eventData0 = ConvertEventData<EventRaceWinner>(receiveBytes);
                            break;
                        case "PENA":
                            eventData0 = ConvertEventData<EventPenalty>(receiveBytes);
                            break;
                        case "OVTK":
                            eventData0 = ConvertEventData<EventOvertake>(receiveBytes);
                            break;
                        case "COLL":
                            eventData0 = ConvertEventData<EventCollision>(receiveBytes);
                            break;
                        case "SCAR":
                            eventData0 = ConvertEventData<EventSafetyCar>(receiveBytes);
                            // Kept apart from the history so the newest safety car state is
                            // readable without scanning the list.
                            LatestData.LastSafetyCarEvent = ((EventData<EventSafetyCar, PacketHeader>)eventData0).Data;
                            break;
                        case "DRSE":
                            // DRS enabled carries no payload, so only the flag is set and the
                            // history entry is untyped.
                            LatestData.RaceControlDRSEnabled = true;
                            break;
                        case "DRSD":
                            eventData0 = ConvertEventData<EventDRSDisabled>(receiveBytes);
                            LatestData.LastDRSDisabledEvent = ((EventData<EventDRSDisabled, PacketHeader>)eventData0).Data;
                            LatestData.RaceControlDRSEnabled = (false);
                            break;
                        case "RDFL":
                            LatestData.RedFlagShown = true;
                            break;
                        case "STLG":
                            eventData0 = ConvertEventData<EventStartLights>(receiveBytes);
                            LatestData.StartLights = ((EventData<EventStartLights, PacketHeader>)eventData0).Data.numLights;
                            // Start lights mean a restart, so a red flag shown earlier is cleared
                            // here.
                            LatestData.RedFlagShown = (false);
                            break;
                        case "SPTP":
                            eventData0 = ConvertEventData<EventSpeedTrap>(receiveBytes);
                            break;
                        case "BUTN":
                            eventData0 = ConvertEventData<EventButtons>(receiveBytes);
                            SetLastButtonStatus(((EventData<EventButtons, PacketHeader>)eventData0).Data.buttonStatus);
                            // Button presses update the button state only and are kept out of the
                            // history, which would otherwise grow on every press.
                            return false;
                        case "SEND":
                            // do not wipe session data at the end of the session - wait for new session
                            break;
                    }
                    // Fallback for codes with no typed payload, so every recorded event carries
                    // its code and header.
                    eventData0 = eventData0 ?? new EventData<PacketHeader>();
                    eventData0.m_eventStringCode = code0;
                    eventData0.Header = (LatestData.PacketEventData.Value.m_header);
                    // The history is read from other threads, so adds take the same list lock.
                    lock (LatestData.EventHistory)
                        LatestData.EventHistory.Add(eventData0);
                    break;
                case (PacketType.CarSetups):
                    LatestData.PacketCarSetupData = PacketUtilities.ConvertToPacket<PacketCarSetupData>(receiveBytes);
                    LatestData.PacketCarSetupDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.Motion):
                    LatestData.PacketMotionData = PacketUtilities.ConvertToPacket<PacketMotionData>(receiveBytes);
                    LatestData.PacketMotionDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.Session):
                    PacketSessionData newSessionPacket = PacketUtilities.ConvertToPacket<PacketSessionData>(receiveBytes);
                    // 25.2 PS5 bug : new session data are sent at the start of each lap with uninialized data
                    // Patch added.. but keep this here just in case
                    if (newSessionPacket.m_trackLength > 0 && newSessionPacket.m_sessionDuration > 0)
                    {
                        LatestData.PacketSessionData = newSessionPacket;
                        if (wasInvalidData) Current.Error("F125 Telemetry bug : Started receiving valid F125 session data");

                        wasInvalidData = false;
                    }
                    else
                    {
                        // Logs only on the change from valid to invalid, not on every bad packet.
                        if (!wasInvalidData)
                            Current.Error("F125 Telemetry bug : Started receiving invalid F125 session data received, " + (LatestData.PacketSessionData != null ? "Keeping previous valid data" : "No previous valid data is available, session informations will be degraded"));
                        // With no earlier data at all, even an invalid packet is kept so session
                        // fields are not empty.
                        if (!LatestData.PacketSessionData.HasValue) // data was never populated
                            LatestData.PacketSessionData = newSessionPacket;
                        wasInvalidData = true;
                    }
                    // The received time is only set once some session data exists.
                    if (LatestData.PacketSessionData.HasValue)
                        LatestData.PacketSessionDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.LapData):
                    LatestData.PacketLapData = PacketUtilities.ConvertToPacket<PacketLapData>(receiveBytes);
                    LatestData.PacketLapDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.Participants):
                    LatestData.PacketParticipantsData = PacketUtilities.ConvertToPacket<PacketParticipantsData>(receiveBytes);
                    LatestData.PacketParticipantsDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.CarTelemetry):
                    LatestData.PacketCarTelemetryData = PacketUtilities.ConvertToPacket<PacketCarTelemetryData>(receiveBytes);
                    LatestData.PacketCarTelemetryDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.CarStatus):
                    LatestData.PacketCarStatusData = PacketUtilities.ConvertToPacket<PacketCarStatusData>(receiveBytes);
                    LatestData.PacketCarStatusDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.FinalClassification):
                    LatestData.PacketFinalClassificationData = PacketUtilities.ConvertToPacket<PacketFinalClassificationData>(receiveBytes);
                    LatestData.PacketFinalClassificationReceived = DateTime.UtcNow;
                    break;
                case (PacketType.LobbyInfo):
                    LatestData.PacketLobbyInfoData = PacketUtilities.ConvertToPacket<PacketLobbyInfoData>(receiveBytes);
                    LatestData.PacketLobbyInfoDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.CarDamage):
                    LatestData.PacketCarDamageData = PacketUtilities.ConvertToPacket<PacketCarDamageData>(receiveBytes);
                    LatestData.PacketCarDamageDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.SessionHistory):
                    PacketSessionHistoryData packetSessionHistory = PacketUtilities.ConvertToPacket<PacketSessionHistoryData>(receiveBytes);
                    // Takes the tyre sets lock first and the session history lock second; other
                    // code taking both should keep this order to avoid deadlock.
                    lock (LatestData.PacketTyreSetsData)
                        lock (LatestData.PacketSessionHistoryData)
                            LatestData.PacketSessionHistoryData[packetSessionHistory.m_carIdx] = packetSessionHistory;
                    LatestData.PacketSessionHistoryDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.TyreSets):
                    PacketTyreSetsData packetTyreSetsData = PacketUtilities.ConvertToPacket<PacketTyreSetsData>(receiveBytes);
                    lock (LatestData.PacketTyreSetsData)
                        LatestData.PacketTyreSetsData[packetTyreSetsData.m_carIdx] = packetTyreSetsData;
                    LatestData.PacketTyreSetsDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.MotionEx):
                    LatestData.PacketMotionExData = PacketUtilities.ConvertToPacket<PacketMotionExData>(receiveBytes);
                    LatestData.PacketMotionExDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.TimeTrial):
                    LatestData.PacketTimeTrialData = PacketUtilities.ConvertToPacket<PacketTimeTrialData>(receiveBytes);
                    LatestData.PacketTimeTrialDataReceived = DateTime.UtcNow;
                    break;
                case (PacketType.LapPositions):
                    LatestData.PacketLapPositionsData = PacketUtilities.ConvertToPacket<PacketLapPositionsData>(receiveBytes);
                    LatestData.PacketLapPositonsDataReceived = DateTime.UtcNow;
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// True only when format equals expected; a mismatch logs one error for the lifetime of
        /// this reader.
        /// </summary>
        private bool CheckFormat(int format, int expected)
        {
            if (format != expected && !wrongFormat)
            {
                wrongFormat = true;
                Current.Error(String.Format("Received wrong telemetry format : {0} (expected {1})", format, expected));
            }

            return format == expected;
        }
    }
}
