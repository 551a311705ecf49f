using System;

namespace LorvoTro.F12018.Packets
{
    /// <summary>
    /// The latest packet of each kind of the 2018 format, each with the time it arrived; each slot
    /// is null until its packet kind first arrives.
    /// </summary>
    public class F12018TelemetryContainer : ICMFIXXXTelemetryContainer
    {
        public PacketCarSetupData? PacketCarSetupData;
        public PacketMotionData? PacketMotionData;
        public PacketSessionData? PacketSessionData;
        public PacketLapData? PacketLapData;
        public PacketEventData? PacketEventData;
        public PacketParticipantsData? PacketParticipantsData;
        public PacketCarTelemetryData? PacketCarTelemetryData;
        public PacketCarStatusData? PacketCarStatusData;

        public DateTime PacketCarSetupDataReceived;
        public DateTime PacketMotionDataReceived;
        public DateTime PacketSessionDataReceived;
        public DateTime PacketLapDataReceived;
        public DateTime PacketEventDataReceived;
        public DateTime PacketParticipantsDataReceived;
        public DateTime PacketCarTelemetryDataReceived;
        public DateTime PacketCarStatusDataReceived;

        /// <summary>
        /// Complete when every kind but the event packet has arrived within the last 120 seconds.
        /// </summary>
        public bool IsComplete()
        {
            DateTime datelow = DateTime.Now.AddSeconds(-120);

            return PacketCarSetupDataReceived > datelow &&
                    PacketMotionDataReceived > datelow &&
                    PacketSessionDataReceived > datelow &&
                    PacketLapDataReceived > datelow &&
                    PacketParticipantsDataReceived > datelow &&
                    PacketCarTelemetryDataReceived > datelow &&
                    PacketCarStatusDataReceived > datelow;
        }
    }
}
