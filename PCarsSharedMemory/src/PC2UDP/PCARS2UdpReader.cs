using System;
using System.Runtime.InteropServices;
using GameReaderCommon;
using GameReaderCommon.UDP;
using PCarsSharedMemory.PC2UDP.Structs;

namespace PCarsSharedMemory.PC2UDP
{
    /// <summary>
    /// Listens for the game's UDP packets (protocol version 2) and folds each one into the
    /// container, which stays the latest data.
    /// </summary>
    public class PCARS2UdpReader : UDPTelemetryReaderBase<PC2UDPTelemetryContainer>
    {
        /// <summary>
        /// One container serves the reader's whole lifetime. Every call updates and returns this
        /// same instance, so a caller's reference also shows later packets.
        /// </summary>
        private readonly PC2UDPTelemetryContainer container = new PC2UDPTelemetryContainer();

        public PCARS2UdpReader(int port) : base(port)
        {
        }

        /// <summary>
        /// A datagram too short for its packet, or of a kind the reader does not use, leaves the
        /// container unchanged.
        /// </summary>
        public override PC2UDPTelemetryContainer Convert(byte[] data)
        {
            // A null datagram or one shorter than the 12-byte header cannot be read, so the
            // container comes back unchanged.
            if (data == null || data.Length < Marshal.SizeOf(typeof(PacketBase)))
                return container;
            var header = data.ConvertToPacket<PacketBase>();
            // Updates happen under the container's own lock, so reads that also lock it never see
            // a packet half applied.
            lock (container)
            {
                switch (header.mPacketType)
                {
                    case EUDPStreamerPacketHandlerType.eCarPhysics:
                        if (Fits<sTelemetryData>(data))
                        {
                            container.sTelemetryData = data.ConvertToPacket<sTelemetryData>();
                            // Local clock time of the last physics packet taken, not the game's
                            // tick.
                            container.sTelemetryDataReceived = DateTime.Now;
                        }
                        break;
                    case EUDPStreamerPacketHandlerType.eRaceDefinition:
                        if (Fits<sRaceData>(data))
                            container.sRaceData = data.ConvertToPacket<sRaceData>();
                        break;
                    case EUDPStreamerPacketHandlerType.eParticipants:
                        if (Fits<sParticipantsData>(data))
                        {
                            var participants = data.ConvertToPacket<sParticipantsData>();
                            container.sParticipantsData = participants;
                            // Partial indexes count from 1 here: index 3 gives slots 32..47. Index
                            // 0 is treated as the first chunk.
                            var first = header.mPartialPacketIndex > 0 ? (header.mPartialPacketIndex - 1) * 16 : 0;
                            // Stops at MaxParticipants so a high partial index cannot write past
                            // the array.
                            for (int i = 0; i < 16 && first + i < PC2UDPTelemetryContainer.MaxParticipants; i++)
                            {
                                container.ParticipantsData[first + i] = new ParticipantName { Name = participants.sName[i].GetName() };
                            }
                        }
                        break;
                    case EUDPStreamerPacketHandlerType.eTimings:
                        if (Fits<sTimingsData>(data))
                            container.sTimingsData = data.ConvertToPacket<sTimingsData>();
                        break;
                    case EUDPStreamerPacketHandlerType.eGameState:
                        if (Fits<sGameStateData>(data))
                            container.sGameStateData = data.ConvertToPacket<sGameStateData>();
                        break;
                    case EUDPStreamerPacketHandlerType.eTimeStats:
                        if (Fits<sTimeStatsData>(data))
                            container.sTimeStatsData = data.ConvertToPacket<sTimeStatsData>();
                        break;
                    case EUDPStreamerPacketHandlerType.eParticipantVehicleNames:
                        if (Fits<sParticipantVehicleNamesData>(data))
                        {
                            var vehicles = data.ConvertToPacket<sParticipantVehicleNamesData>();
                            foreach (var vehicle in vehicles.sVehicles)
                            {
                                // sIndex comes from the datagram; entries outside the array are
                                // dropped.
                                if (vehicle.sIndex < PC2UDPTelemetryContainer.MaxParticipants)
                                    container.ParticipantVehiclesInfo[vehicle.sIndex] = new ParticipantName { Name = PC2Helper.getNameFromBytes(vehicle.sName) };
                            }
                        }
                        // Other packet types, such as weather and vehicle names, are ignored.
                        break;
                }
                return container;
            }
        }

        /// <summary>
        /// Compares against the marshaled size, which with Pack = 1 equals the bytes on the wire,
        /// e.g. 1136 for sParticipantsData.
        /// </summary>
        private static bool Fits<T>(byte[] data) => data.Length >= Marshal.SizeOf(typeof(T));
    }
}
