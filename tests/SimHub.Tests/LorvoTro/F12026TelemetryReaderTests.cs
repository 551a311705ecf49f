using System;
using System.Text;
using GameReaderCommon;
using GameReaderCommon.UDP;
using global::LorvoTro.F12026;
using global::LorvoTro.F12026.Packets;
using Xunit;

namespace SimHub.Tests.LorvoTro
{
    /// <summary>
    /// Shares a collection with the other loopback reader tests, so xUnit runs them one after
    /// another rather than alongside each other.
    /// </summary>
    [Collection(LoopbackGame.Collection)]
    public class F12026TelemetryReaderTests
    {
        /// <summary>
        /// The player is car 1, not car 0, so a reader that ignores m_playerCarIndex and reads the
        /// first car gives wrong values.
        /// </summary>
        private const byte Player = 1;

        /// <summary>
        /// A zeroed packet of the given kind with its header set as the game sets it.
        /// </summary>
        private static T Packet<T>(PacketType id, ushort format = 2026)
        {
            // Sized by Marshal.SizeOf so the byte array has exactly the packet's marshalled layout
            // before it is converted back.
            var bytes = new byte[System.Runtime.InteropServices.Marshal.SizeOf(typeof(T))];
            // The packet format is in the first two bytes; passing another year lets a test send
            // packets the reader must refuse.
            BitConverter.GetBytes(format).CopyTo(bytes, 0);
            bytes[6] = (byte)id;                 // m_packetId
            bytes[27] = Player;                  // m_playerCarIndex
            bytes[28] = 255;                     // m_secondaryPlayerCarIndex
            return bytes.ConvertToPacket<T>();
        }

        private static byte[] Bytes<T>(T packet) => PacketUtilities.ConvertPacketToByteArray(packet);

        private static byte[] Event(string code, params byte[] details)
        {
            var p = Packet<PacketEventData>(PacketType.Event);
            p.m_eventStringCode = Encoding.ASCII.GetBytes(code);
            // Details shorter than m_eventDetails leave the remaining bytes zero; longer ones make
            // Array.Copy throw.
            Array.Copy(details, p.m_eventDetails, details.Length);
            return Bytes(p);
        }

        /// <summary>
        /// The eight kinds of packet a snapshot needs, the player's car (index 1) at 212 km/h.
        /// </summary>
        private static byte[][] CorePackets(ushort trackLength = 5000)
        {
            var motion = Packet<PacketMotionData>(PacketType.Motion);
            motion.m_carMotionData[Player].m_worldPositionX = 12.5f;
            var session = Packet<PacketSessionData>(PacketType.Session);
            session.m_trackLength = trackLength;
            session.m_sessionDuration = 3600;
            session.m_trackId = 7;
            var lap = Packet<PacketLapData>(PacketType.LapData);
            lap.m_lapData[Player].m_lapDistance = 1250f;
            // With 1 minute below, the sector time comes to 60000 + 2345 = 62345 ms.
            lap.m_lapData[Player].m_sector1TimeMSPart = 2345;
            lap.m_lapData[Player].m_sector1TimeMinutesPart = 1;
            var participants = Packet<PacketParticipantsData>(PacketType.Participants);
            participants.m_participants[Player].m_raceNumber = 44;
            var telemetry = Packet<PacketCarTelemetryData>(PacketType.CarTelemetry);
            telemetry.m_carTelemetryData[Player].m_speed = 212;
            // Car 0 runs at 99 km/h, so an assertion of 212 only passes when the player's index is
            // used.
            telemetry.m_carTelemetryData[0].m_speed = 99;
            var status = Packet<PacketCarStatusData>(PacketType.CarStatus);
            status.m_carStatusData[Player].m_fuelInTank = 42.5f;
            var motionEx = Packet<PacketMotionExData>(PacketType.MotionEx);
            // Index 2 of m_wheelSpeed is what the snapshot reads as front left.
            motionEx.m_wheelSpeed[2] = 58.5f;
            return new[]
            {
                Bytes(motion), Bytes(session), Bytes(lap), Bytes(participants), Bytes(Packet<PacketCarSetupData>(PacketType.CarSetups)),
                Bytes(telemetry), Bytes(status), Bytes(motionEx),
            };
        }

        [Fact]
        public void PacketsOfTheGameBecomeASnapshotOfThePlayersCar()
        {
            var port = LoopbackGame.FreePort();
            using (var reader = new F12026TelemetryReader(port))
            {
                // The packets go to the reader's port until it reports running, and the assertion
                // fails if it never does.
                Assert.True(LoopbackGame.SendUntil(port, () => reader.IsRunning, CorePackets()));

                var snapshot = new F12026TelemetryContainerEx(reader.LatestData);
                Assert.Equal(212, snapshot.PlayerCarTelemetryData.m_speed);
                Assert.Equal(42.5f, snapshot.PlayerCarStatusData.m_fuelInTank);
                Assert.Equal(12.5f, snapshot.PlayerMotionData.m_worldPositionX);
                Assert.Equal(44, snapshot.PlayerParticipantData.m_raceNumber);
                Assert.Equal(62345, snapshot.PlayerLapData.m_sector1TimeInMS());
                Assert.Equal(58.5f, snapshot.sWheelSpeedFrontLeft);
                Assert.Equal(5000, snapshot.PacketSessionData.m_trackLength);
            }
        }

        /// <summary>
        /// Calls the reader's decoding directly, without the socket.
        /// </summary>
        private class Reader : F12026TelemetryReader
        {
            public Reader() : base(LoopbackGame.FreePort()) { }

            /// <summary>
            /// The header is parsed from the datagram's own first bytes, as the packet types are
            /// distinguished by it.
            /// </summary>
            public bool Feed(byte[] datagram) => FetchData(datagram, datagram.ConvertToPacket<PacketHeader>());
        }

        [Fact]
        public void PacketsOfAnotherFormatAreRefused()
        {
            using (var reader = new Reader())
            {
                // A 2025 packet must be refused and leave nothing stored.
                var telemetry = Packet<PacketCarTelemetryData>(PacketType.CarTelemetry, 2025);
                Assert.False(reader.Feed(Bytes(telemetry)));
                Assert.Null(reader.LatestData.PacketCarTelemetryData);
            }
        }

        [Fact]
        public void EventsResetTheSessionSetButtonsAndKeepTheirHistory()
        {
            using (var reader = new Reader())
            {
                // The full set comes first so the data is complete before events arrive.
                foreach (var p in CorePackets()) reader.Feed(p);
                Assert.True(reader.LatestData.IsComplete());

                // BUTN updates the button status from the first four detail bytes (0x01 gives 1)
                // and is kept out of the event history.
                Assert.False(reader.Feed(Event("BUTN", 0x01, 0x00, 0x00, 0x00)));
                Assert.Equal(1u, reader.GetLastButtonStatus());
                Assert.Empty(reader.LatestData.EventHistory);

                Assert.True(reader.Feed(Event("STLG", 3)));
                Assert.Equal(3, reader.LatestData.StartLights);
                Assert.True(reader.Feed(Event("DRSD", 2)));
                Assert.False(reader.LatestData.RaceControlDRSEnabled);
                Assert.Equal(2, reader.LatestData.LastDRSDisabledEvent.reason);
                // The history keeps events in the order they arrived.
                Assert.Equal(new[] { "STLG", "DRSD" }, reader.LatestData.EventHistory.ConvertAll(e => e.m_eventStringCode));

                // SSTA starts a new session: stored packets and event history are cleared.
                Assert.False(reader.Feed(Event("SSTA")));
                Assert.Null(reader.LatestData.PacketCarTelemetryData);
                Assert.Empty(reader.LatestData.EventHistory);
            }
        }

        [Fact]
        public void ParticipantsAreReadAtTheirPlacesInTheGamesPacket()
        {
            using (var reader = new Reader())
            {
                // As the game lays it out: the 29-byte header, the count of active cars, then 57 bytes
                // a car: AI flag, driver, network and team ids, my-team flag, race number, nationality,
                // name.
                var bytes = Bytes(Packet<PacketParticipantsData>(PacketType.Participants));
                // The header is 29 bytes, plus 1 for the count, so cars start at 30; car 1 starts
                // at 30 + 57 = 87. The team id is at +3, the race number at +5 and the name at +7.
                var car = 30 + 57 * Player;
                bytes[car + 3] = 1;
                bytes[car + 5] = 44;
                Encoding.ASCII.GetBytes("HAM").CopyTo(bytes, car + 7);
                reader.Feed(bytes);

                var participant = reader.LatestData.PacketParticipantsData.Value.m_participants[Player];
                Assert.Equal(1, participant.m_teamId);
                Assert.Equal(44, participant.m_raceNumber);
                Assert.Equal("HAM", Encoding.ASCII.GetString(participant.m_name, 0, 3));
            }
        }

        [Fact]
        public void ACarWithNoTyreSetFittedStillGivesASnapshot()
        {
            using (var reader = new Reader())
            {
                foreach (var p in CorePackets()) reader.Feed(p);
                var tyres = Packet<PacketTyreSetsData>(PacketType.TyreSets);
                tyres.m_carIdx = Player;
                // A fitted index of 255 lies past any tyre set; the snapshot must still be built
                // and keep it as it is.
                tyres.m_fittedIdx = 255;
                reader.Feed(Bytes(tyres));

                var snapshot = new F12026TelemetryContainerEx(reader.LatestData);
                Assert.Equal(255, snapshot.PlayerTyreSetData.m_fittedIdx);
                Assert.Equal(212, snapshot.PlayerCarTelemetryData.m_speed);
            }
        }

        [Fact]
        public void ASessionPacketWithoutTrackKeepsTheLastValidOne()
        {
            using (var reader = new Reader())
            {
                // Index 1 of the core packets is the session packet.
                var invalid = CorePackets(trackLength: 0)[1];
                reader.Feed(invalid);
                // Nothing better yet: the invalid one is kept.
                Assert.Equal(0, reader.LatestData.PacketSessionData.Value.m_trackLength);

                reader.Feed(CorePackets()[1]);
                // Once a valid session has been received, one with a zero track length no longer
                // replaces it.
                reader.Feed(invalid);
                Assert.Equal(5000, reader.LatestData.PacketSessionData.Value.m_trackLength);
            }
        }
    }
}
