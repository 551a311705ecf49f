/*
 * Decodes Wreckfest 2 UDP packets into one long-lived store. OnAcceptBytes accepts only datagrams
 * whose header signature matches, and starts a fresh store when the reader is not running. Convert
 * reads the header's packet type and marshals the matching struct. Main, motion, info and damage
 * packets go straight into the store. Leaderboard, timing and sector packets are staged and copied
 * in as a set only when all three share one session time. Convert returns the same store instance
 * for every packet until a main packet with a lower race time, or a restart, replaces it.
 */
using GameReaderCommon.UDP;
using GSIReader.Wreckfest2.Models;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2
{
    public class Wreckfest2Reader : UDPTelemetryReaderBase<WreckFest2DataStore>
    {
        /// <summary>
        /// Store returned by every Convert call. Staging is never reset and always holds the newest
        /// packet of each of the three staged types.
        /// </summary>
        WreckFest2DataStore _current = new WreckFest2DataStore();
        WreckFest2DataStaging _currentStaging = new WreckFest2DataStaging();
        public Wreckfest2Reader(int port) : base(port)
        {
            OnAcceptBytes += Wreckfest2Reader_OnAcceptBytes;
        }

        /// <summary>
        /// The connection is treated as lost after 2 seconds without packets.
        /// </summary>
        public override int DisconnectTimeoutSeconds => 2;

        /// <summary>
        /// Fails with a default value when the buffer is null or shorter than the struct's
        /// marshalled size. Extra trailing bytes are ignored and the struct is read from offset 0.
        /// </summary>
        static bool TryReadStruct<T>(byte[] data, out T value) where T : struct
        {
            var s = Marshal.SizeOf<T>();

            if (data == null || data.Length < s)
            {
                value = default;
                return false;
            }

            // The array is pinned so the garbage collector cannot move it while PtrToStructure
            // reads from its address.
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            value = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return true;
        }

        private static T ReadStructOrThrow<T>(byte[] data) where T : struct
        {
            if (!TryReadStruct(data, out T value))
                throw new ArgumentException(
                    $"Buffer too small for {typeof(T).Name} (need {Unsafe.SizeOf<T>()} bytes, got {data?.Length ?? 0}).");
            return value;
        }

        public override double PauseDelaySeconds => base.PauseDelaySeconds;

        private void Wreckfest2Reader_OnAcceptBytes(object sender, byte[] data, AcceptEventArgs e)
        {
            // When the reader is not running, the store is replaced so data from an earlier
            // connection does not mix with new packets.
            if (!IsRunning)
                _current = new WreckFest2DataStore();

            // Throws on any datagram shorter than the header. Otherwise packets whose signature
            // differs from the expected constant are rejected.
            var header = ReadStructOrThrow<PacketHeader>(data);
            if (header.signature != 1869769584u)
                e.Accept = false;
            else
                e.Accept = true;
        }

        public override WreckFest2DataStore Convert(byte[] data)
        {
            var header = ReadStructOrThrow<PacketHeader>(data);

            switch (header.packetType)
            {
                case PacketType.PACKET_TYPE_MAIN:
                    {
                        var main = ReadStructOrThrow<PacketMain>(data);
                        // New session started
                        var old = _current?.Main?.header.raceTime;
                        // With no earlier main packet, old is null and the comparison is false, so
                        // nothing resets. A stored race time of 120.5 followed by 3.0 starts a new
                        // store.
                        if (old > main.header.raceTime)
                            _current = new WreckFest2DataStore();

                        _current.Main = main;
                        break;
                    }
                case PacketType.PACKET_TYPE_PARTICIPANTS_LEADERBOARD:
                    _currentStaging.ParticipantsLeaderboard = ReadStructOrThrow<PacketParticipantsLeaderboard>(data);
                    break;
                case PacketType.PACKET_TYPE_PARTICIPANTS_TIMING:
                    _currentStaging.ParticipantsTiming = ReadStructOrThrow<PacketParticipantsTiming>(data);
                    // Only timing, sector and motion packets trigger the staging check. A
                    // leaderboard arriving last waits in staging until the next packet of one of
                    // those types.
                    CheckStaging();
                    break;
                case PacketType.PACKET_TYPE_PARTICIPANTS_TIMING_SECTORS:
                    _currentStaging.ParticipantsTimingSectors = ReadStructOrThrow<PacketParticipantsTimingSectors>(data);
                    CheckStaging();
                    break;
                case PacketType.PACKET_TYPE_PARTICIPANTS_MOTION:
                    _current.ParticipantsMotion = ReadStructOrThrow<PacketParticipantsMotion>(data);
                    CheckStaging();
                    break;
                case PacketType.PACKET_TYPE_PARTICIPANTS_INFO:
                    _current.ParticipantsInfo = ReadStructOrThrow<PacketParticipantsInfo>(data);
                    break;
                case PacketType.PACKET_TYPE_PARTICIPANTS_DAMAGE:
                    _current.ParticipantsDamage = ReadStructOrThrow<PacketParticipantsDamage>(data);
                    break;
                default:
                    break;
            }

            // Other packet types leave the store as it was. The same instance is returned either
            // way.
            return _current;
        }

        private void CheckStaging()
        {
            if (_currentStaging.IsReady)
            {
                // All three staged packets must carry the same session time. For example 10.2,
                // 10.2 and 10.1 are not copied, and the store keeps its previous set until the
                // lagging packet catches up.
                if (
                    _currentStaging.ParticipantsLeaderboard.Value.header.sessionTime == _currentStaging.ParticipantsTiming.Value.header.sessionTime &&
                    _currentStaging.ParticipantsLeaderboard.Value.header.sessionTime == _currentStaging.ParticipantsTimingSectors.Value.header.sessionTime
                )
                {
                    _current.ParticipantsLeaderboard = _currentStaging.ParticipantsLeaderboard;
                    _current.ParticipantsTiming = _currentStaging.ParticipantsTiming;
                    _current.ParticipantsTimingSectors = _currentStaging.ParticipantsTimingSectors;
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
