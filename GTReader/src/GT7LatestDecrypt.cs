using GameReaderCommon;
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;

namespace GTReader
{
    /// <summary>
    /// Decrypts and parses the GT7 packets that GT7LatestReader receives. Each packet is Salsa20
    /// encrypted with the GT7 key (GTDecrypt.GT7Key); the 8-byte nonce is built, as in GTDecrypt,
    /// from the 32-bit value at 0x40: (value ^ mask) followed by value. The mask depends on the
    /// packet format the console was asked for by the heartbeat; the format is found by trying each
    /// known mask until the decrypted magic matches.
    /// Holds state across calls (lap time guess, acceleration), so one instance serves one stream.
    /// </summary>
    public class GT7LatestDecrypt
    {
        /// <summary>"0S7G" read little-endian: the first four bytes of every decrypted GT7 packet.</summary>
        public const int GT7Magic = 0x47375330;

        /// <summary>
        /// Packet format letters (the heartbeat byte, GT7PollVersion) and the mask applied to the
        /// nonce value for each. 'A' is GTDecrypt's mask.
        /// </summary>
        public static readonly (char Version, uint Mask)[] Schemes =
        {
            ('A', 0xDEADBEAF),
            ('B', 0xDEADBEEF),
            ('~', 0x55FABB4F),
        };

        public static byte[] GetIV(byte[] source, uint mask)
        {
            uint nonce = BitConverter.ToUInt32(source, 0x40);
            return BitConverter.GetBytes(nonce ^ mask).Concat(BitConverter.GetBytes(nonce)).ToArray();
        }

        /// <summary>
        /// Returns the detected format letter and the decrypted bytes. Throws when the packet is
        /// too short to hold the nonce or no known format decrypts it.
        /// </summary>
        public (char, byte[]) Decrypt(byte[] source)
        {
            if (source == null || source.Length < 0x44)
                throw new InvalidDataException("GT7 packet too short");

            foreach (var scheme in Schemes)
            {
                byte[] decrypted;
                using (var t = new Salsa20CryptoTransform(GTDecrypt.GT7Key, GetIV(source, scheme.Mask)))
                {
                    decrypted = t.TransformFinalBlock(source, 0, source.Length);
                }
                if (BitConverter.ToInt32(decrypted, 0) == GT7Magic)
                    return (scheme.Version, decrypted);
            }

            throw new InvalidDataException("GT7 packet of an unknown format");
        }

        private GT7LatestPacket? lastPacket = null;
        private int lapPacketcount = 0;

        /// <summary>
        /// Maps the decrypted bytes on GT7LatestPacket (fields a shorter format lacks stay zero) and
        /// fills the values the manager reads but the packet does not carry: wheel speeds and
        /// slips, local rotation and velocity, acceleration (velocity change over the packet ids'
        /// 60 Hz time) and a lap time guessed from the packets counted since the last lap change.
        /// </summary>
        public GT7LatestPacket ToPacket(byte[] data)
        {
            int size = Marshal.SizeOf(typeof(GT7LatestPacket));
            if (data.Length < size)
            {
                Array.Resize(ref data, size);
            }

            var result = GameReaderCommon.PacketUtilities.ConvertToPacket<GT7LatestPacket>(data);
            result.Wheel_Speed = new float[4];
            result.Wheel_Slip = new float[4];
            for (int i = 0; i < 4; i++)
            {
                result.Wheel_Speed[i] = (float)Math.Abs(3.6 * result.Wheel_RevPerSecond[i] * result.Tire_TireRadius[i]);
                result.Wheel_Slip[i] = (float)(result.SpeedMPS > 0 ? Math.Abs(result.Wheel_Speed[i] - (result.SpeedMPS * 3.6)) / (result.SpeedMPS * 3.6) : 0);
            }
            result.LocalRotation = GeometryUtilities.ToEulerAngle(result.Rotation.X, result.Rotation.Y, result.Rotation.Z, result.RelativeOrientationToNorth);
            result.LocalVelocity = GeometryUtilities.TransformRightChain(result.Velocity, new Quaternion(result.Rotation.X, result.Rotation.Y, result.Rotation.Z, result.RelativeOrientationToNorth));
            result.Acceleration = new Vector3();
            result.GuessedLapTime = TimeSpan.Zero;

            if (lastPacket is GT7LatestPacket last && last.PacketId < result.PacketId)
            {
                float timeDif = (result.PacketId - last.PacketId) / 60.0f;
                result.Acceleration = (result.LocalVelocity - last.LocalVelocity) / timeDif;

                if (result.LastLapTime != last.LastLapTime || result.BestLapTime != last.BestLapTime || result.LapCount < 0
                    || result.TimeOfDayProgression < last.TimeOfDayProgression || result.TimeOfDayProgression - last.TimeOfDayProgression > 10000)
                {
                    lapPacketcount = 0;
                }
                if (result.TimeOfDayProgression > last.TimeOfDayProgression)
                {
                    lapPacketcount++;
                }
                if (result.LapCount >= 0)
                {
                    result.GuessedLapTime = TimeSpan.FromSeconds(lapPacketcount / 60.0);
                }
            }
            else
            {
                lapPacketcount = 0;
            }

            lastPacket = result;
            return result;
        }
    }
}
