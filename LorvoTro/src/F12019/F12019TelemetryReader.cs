/*
 * Decodes each incoming UDP payload from the 2019 game into the matching packet struct, using the
 * packet id from an already-parsed header, and stores it with a local receive time in LatestData,
 * the container shared with the base reader. FetchData is the per-packet hook. GetCode turns an
 * event packet's code elements into a string so that the SSTA code can trigger a reset. Car
 * telemetry packets also pass their button bitfield to the base class.
 */
using LorvoTro.F12019.Packets;
using GameReaderCommon;
using System;
using System.Linq;

namespace LorvoTro.F12019
{
    /// <summary>
    /// Reads the content of telemetry packets
    /// </summary>
    public class F12019TelemetryReader : F1XXXXTelemetryReaderBase<F12019TelemetryContainer, PacketHeader>, IUDPForward
    {
        public F12019TelemetryReader(int port = 20777) : base(port) { }

        /// <summary>
        /// Casts each element of the event code to a char one-for-one, so four code elements give a
        /// four-character string such as SSTA.
        /// </summary>
        private string GetCode(PacketEventData eventData)
        {
            return new string(eventData.m_eventStringCode.Select(i => (char)i).ToArray());
        }
        /// <summary>
        /// Returns false only after an SSTA event has reset LatestData. Every other packet returns
        /// true, including an id that matches no case and is therefore ignored.
        /// </summary>
        protected override bool FetchData(byte[] receiveBytes, PacketHeader header)
        {
            byte packetId = header.m_packetId;

            switch ((PacketType)packetId)
            {
                case (PacketType.Event):
                    // The receive time is taken right after conversion, so each Received stamp
                    // marks when that packet type was last stored.
                    LatestData.PacketEventData = PacketUtilities.ConvertToPacket<PacketEventData>(receiveBytes);
                    LatestData.PacketEventDataReceived = DateTime.Now;

                    // The event packet is stored and stamped before this check, and
                    // ResetLatestData is then called, so the check runs on the freshly stored
                    // packet.
                    if (GetCode(LatestData.PacketEventData.Value) == "SSTA")
                    {
                        ResetLatestData();
                        return false;
                    }
                    break;
                case (PacketType.CarSetups):
                    LatestData.PacketCarSetupData = PacketUtilities.ConvertToPacket<PacketCarSetupData>(receiveBytes);
                    LatestData.PacketCarSetupDataReceived = DateTime.Now;
                    break;
                case (PacketType.Motion):
                    LatestData.PacketMotionData = PacketUtilities.ConvertToPacket<PacketMotionData>(receiveBytes);
                    LatestData.PacketMotionDataReceived = DateTime.Now;
                    break;
                case (PacketType.Session):
                    LatestData.PacketSessionData = PacketUtilities.ConvertToPacket<PacketSessionData>(receiveBytes);
                    LatestData.PacketSessionDataReceived = DateTime.Now;
                    break;
                case (PacketType.LapData):
                    LatestData.PacketLapData = PacketUtilities.ConvertToPacket<PacketLapData>(receiveBytes);
                    LatestData.PacketLapDataReceived = DateTime.Now;
                    break;
                case (PacketType.Participants):
                    LatestData.PacketParticipantsData = PacketUtilities.ConvertToPacket<PacketParticipantsData>(receiveBytes);
                    LatestData.PacketParticipantsDataReceived = DateTime.Now;
                    break;
                case (PacketType.CarTelemetry):
                    LatestData.PacketCarTelemetryData = PacketUtilities.ConvertToPacket<PacketCarTelemetryData>(receiveBytes);
                    LatestData.PacketCarTelemetryDataReceived = DateTime.Now;
                    // The button state is forwarded only from car telemetry packets, after that
                    // packet has been stored.
                    SetLastButtonStatus(LatestData.PacketCarTelemetryData.Value.m_buttonStatus);
                    break;
                case (PacketType.CarStatus):
                    LatestData.PacketCarStatusData = PacketUtilities.ConvertToPacket<PacketCarStatusData>(receiveBytes);
                    LatestData.PacketCarStatusDataReceived = DateTime.Now;
                    break;
            }
            return true;
        }
    }
}
