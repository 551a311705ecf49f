/*
 * Decrypts GT Sport and GT7 telemetry datagrams with Salsa20 and turns them into GTPacket values
 * with derived data added. The key is chosen by game version, and the nonce is built from four
 * bytes of the datagram itself. ToPacket marshals the plaintext and computes wheel speeds, slip,
 * local rotation and local velocity. It then compares with the previous packet it kept to derive
 * acceleration and a guessed lap time, so one instance carries state from call to call and sees
 * packets in the order they are passed to it.
 */
using GameReaderCommon;
using GameReaderCommon.UDP;
using System;
using System.Linq;
using System.Numerics;
using System.Text;

namespace GTReader
{
    public class GTDecrypt
    {
        /// <summary>
        /// Each key is the first 32 ASCII bytes of its text.
        /// </summary>
        public static readonly byte[] GT7Key = Encoding.ASCII.GetBytes("Simulator Interface Packet GT7 ver 0.0").Take(32).ToArray();
        public static readonly byte[] GTSportKey = Encoding.ASCII.GetBytes("Simulator Interface Packet ver 0.0").Take(32).ToArray();


        /// <summary>
        /// The whole datagram is transformed, including the bytes the nonce was read from. Any
        /// version other than GT7 uses the GT Sport key.
        /// </summary>
        public byte[] Decrypt(byte[] source, GTVersion version)
        {
            var t = new Salsa20CryptoTransform(version == GTVersion.GT7 ? GT7Key : GTSportKey, GetIV(source));
            return t.TransformFinalBlock(source, 0, source.Length);
        }

        /// <summary>
        /// Reads the 32-bit value at offset 0x40 and builds an 8-byte nonce: that value XORed with
        /// a fixed constant, followed by the value itself. BitConverter throws when the datagram is
        /// shorter than 0x44 bytes.
        /// </summary>
        private static byte[] GetIV(byte[] source)
        {
            UInt32 num = BitConverter.ToUInt32(source, 0x40);
            return BitConverter.GetBytes((Int32)(num ^ 0xDEADBEAF)).Concat(BitConverter.GetBytes((Int32)num)).ToArray();
        }


        /// <summary>
        /// The previous result and the count of time-advancing packets since the last lap reset;
        /// both persist across calls.
        /// </summary>
        private GTPacket? lastPacket = null;
        private int? lapPacketcount = null;
        public GTPacket ToPacket(byte[] data)
        {
            // The struct holds more than the wire packet (computed values after CarCode): the
            // missing tail reads as zeros.
            if (data.Length < System.Runtime.InteropServices.Marshal.SizeOf(typeof(GTPacket)))
                Array.Resize(ref data, System.Runtime.InteropServices.Marshal.SizeOf(typeof(GTPacket)));
            var result = PacketUtilities.ConvertToPacket<GTPacket>(data);
            // A new array on each call keeps lastPacket's speeds from being overwritten.
            result.Wheel_Speed = new float[4];
            for (int i = 0; i < 4; i++)
            {
                // Wheel_RevPerSecond times Tire_TireRadius, scaled by 3.6 and taken as a
                // magnitude. For example, 50 and 0.33 give 59.4.
                result.Wheel_Speed[i] = (float)Math.Abs(3.6 * result.Wheel_RevPerSecond[i] * result.Tire_TireRadius[i]);
                // The relative gap between wheel speed and car speed, both scaled by 3.6. A wheel
                // at 66 with SpeedMPS 16.67 (60 after scaling) gives 0.1. When SpeedMPS is zero or
                // negative, slip is 0 and no division happens.
                result.Wheel_Slip[i] = (float)(result.SpeedMPS > 0 ? Math.Abs(result.Wheel_Speed[i] - (result.SpeedMPS * 3.6)) / (result.SpeedMPS * 3.6) : 0);
            }
            result.LocalRotation = GeometryUtilities.ToEulerAngle(result.Rotation.X, result.Rotation.Y, result.Rotation.Z, result.RelativeOrientationToNorth);
            result.LocalVelocity = GetLocalVelocity(result);
            // These defaults stay for the first packet and whenever PacketId did not increase.
            result.GuessedLapTime = TimeSpan.Zero;
            result.Acceleration = new Vector3();
            if (lastPacket is not null)
            {
                // A PacketId that did not increase restarts lap counting. Acceleration then stays
                // zero and no lap time is guessed for this packet.
                if (lastPacket.Value.PacketId >= result.PacketId)
                {
                    //generate new data   
                    lapPacketcount = 0;
                }
                else
                {
                    // Packet ids are counted at 60 per second, so a gap of 3 ids is 0.05 s.
                    float time_dif = ((result.PacketId - lastPacket?.PacketId) / 60.0f) ?? 0;             
                    if (time_dif > 0)
                    {
                        // Acceleration is the change in local velocity divided by that interval;
                        // equal velocities leave it at zero.
                        if (result.LocalVelocity != lastPacket.Value.LocalVelocity)
                        {
                            result.Acceleration = (result.LocalVelocity - lastPacket.Value.LocalVelocity) / time_dif;
                        }
                    }

                    // Each of these checks resets the count: a changed last or best lap time, a
                    // negative LapCount, a time of day that went backwards, or a time of day that
                    // jumped forward by more than 10000.
                    if (result.LastLapTime != lastPacket.Value.LastLapTime)
                    {
                        lapPacketcount = 0;
                    }
                    if (result.BestLapTime != lastPacket.Value.BestLapTime)
                    {
                        lapPacketcount = 0;
                    }
                    if (result.LapCount < 0)
                    {
                        lapPacketcount = 0;
                    }
                    if (result.TimeOfDayProgression < lastPacket.Value.TimeOfDayProgression)
                    {
                        lapPacketcount = 0;
                    }
                    if (result.TimeOfDayProgression - lastPacket.Value.TimeOfDayProgression > 10000)
                    {
                        lapPacketcount = 0;
                    }
                    if (lastPacket is null)
                    {
                        lapPacketcount = 0;
                    }
                    // Only packets whose time of day advanced are counted, so packets with an
                    // unchanged time of day do not lengthen the guess.
                    if (result.TimeOfDayProgression > lastPacket.Value.TimeOfDayProgression)
                    {
                        lapPacketcount = lapPacketcount + 1;
                    }
                    // Each counted packet stands for 1/60 s, so 120 counted packets give a guessed
                    // lap time of 2 seconds. A negative LapCount leaves the guess at zero.
                    if (result.LapCount >= 0 && lapPacketcount is not null)
                    {
                        result.GuessedLapTime = TimeSpan.FromSeconds((double)(lapPacketcount.Value * 0.016666668f));
                    }
                }
            }
            else
            {
                //start generating first data
                lapPacketcount = 0;
            }
            // Stored after all derivations, so the next call compares against this packet's
            // derived LocalVelocity too.
            lastPacket = result;
            return result;
        }

        /// <summary>
        /// The three rotation fields and RelativeOrientationToNorth become the X, Y, Z and W of a
        /// quaternion, which transforms the world velocity.
        /// </summary>
        private Vector3 GetLocalVelocity(GTPacket res)
        {
            return GeometryUtilities.TransformRightChain(res.Velocity, new Quaternion(res.Rotation.X, res.Rotation.Y, res.Rotation.Z, res.RelativeOrientationToNorth));
        }
    }
}
