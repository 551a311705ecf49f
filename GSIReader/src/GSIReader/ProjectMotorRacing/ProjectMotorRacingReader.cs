using System;
using GameReaderCommon.UDP;
using GSIReader.ProjectMotorRacing.Marshaller;
using GSIReader.ProjectMotorRacing.Models;

namespace GSIReader.ProjectMotorRacing
{
    /// <summary>
    /// Reads the game's UDP packets (type byte, version ushort, then the packet) into one running
    /// telemetry; each datagram gives a snapshot of it. When a participant starts a new lap, the
    /// previous lap's time and splits become its last lap, and its best lap's splits are kept when
    /// its best time changes.
    /// </summary>
    public class ProjectMotorRacingReader : UDPTelemetryReaderBase<ProjectMotorRacingTelemetry>
    {
        /// <summary>
        /// Three header bytes come first: a type byte, then a ushort version. The packet body
        /// starts after them.
        /// </summary>
        private const int HeaderLength = 3;

        /// <summary>
        /// Guards current and playerVehicleId, so each update and the snapshot taken from it happen
        /// together.
        /// </summary>
        private readonly object sync = new object();
        private ProjectMotorRacingTelemetry current = ProjectMotorRacingTelemetry.CreateDummy();
        private uint? playerVehicleId;

        public ProjectMotorRacingReader(int port) : base(port)
        {
        }

        public override ProjectMotorRacingTelemetry Convert(byte[] data)
        {
            // The type comes from the first byte, so an empty datagram throws before the lock is
            // taken.
            var packetType = (UDPPacketType)data[0];
            lock (sync)
            {
                switch (packetType)
                {
                    case UDPPacketType.RaceInfo:
                        current.RaceInfo = UdpMarshaller.Read<UDPRaceInfo>(packetType, data, HeaderLength);
                        break;
                    case UDPPacketType.ParticipantRaceState:
                        OnRaceState(UdpMarshaller.Read<UDPParticipantRaceState>(packetType, data, HeaderLength));
                        break;
                    case UDPPacketType.ParticipantVehicleTelemetry:
                        OnTelemetry(UdpMarshaller.Read<UDPVehicleTelemetry>(packetType, data, HeaderLength));
                        break;
                    case UDPPacketType.SessionStopped:
                        // A stopped session drops all gathered state and forgets which vehicle is
                        // the player.
                        current = ProjectMotorRacingTelemetry.CreateDummy();
                        playerVehicleId = null;
                        break;
                    default:
                        // An unknown type throws and leaves current as it was.
                        throw new InvalidOperationException($"Unknown packet type {data[0]}");
                }
                return current.Snapshot();
            }
        }

        private void OnRaceState(UDPParticipantRaceState state)
        {
            var id = state.m_vehicleId;
            // On a vehicle's first state, previous is null, so that first packet never counts as a
            // new lap.
            current.ParticipantsRaceState.TryGetValue(id, out var previous);
            if (!current.ParticipantsRaceStateExtra.TryGetValue(id, out var extra))
            {
                // Empty arrays rather than null, so readers of the splits never need a null check.
                extra = new UDPParticipantRaceStateExtra { LastLapSectorTimes = new float[0], BestLapSectorTimes = new float[0] };
                current.ParticipantsRaceStateExtra[id] = extra;
            }

            // Only a rise in the lap number moves the previous lap's time and splits into the
            // last-lap fields.
            if (previous != null && state.m_currentLap > previous.m_currentLap)
            {
                extra.LastLapTime = previous.m_currentLapTime;
                extra.LastLapSectorTimes = previous.m_currentSectorTimes ?? new float[0];
                // The best splits are taken from the lap just finished only if the best time is
                // positive and has changed with that lap.
                if (state.m_bestLapTime > 0 && state.m_bestLapTime != previous.m_bestLapTime)
                {
                    extra.BestLapSectorTimes = extra.LastLapSectorTimes;
                }
            }

            current.ParticipantsRaceState[id] = state;
            // Only m_isPlayer == 1 marks the player. Any other value leaves the player fields
            // untouched.
            if (state.m_isPlayer == 1)
            {
                playerVehicleId = id;
                current.PlayerRaceState = state;
                current.PlayerRaceStateExtra = extra;
            }
        }

        private void OnTelemetry(UDPVehicleTelemetry telemetry)
        {
            current.ParticipantsVehicleTelemetry[telemetry.m_vehicleId] = telemetry;
            // Telemetry that arrives before the player's race state is kept per vehicle only.
            // While playerVehicleId is null, the comparison is false.
            if (playerVehicleId == telemetry.m_vehicleId)
            {
                current.PlayerTelemetry = telemetry;
            }
        }
    }
}
