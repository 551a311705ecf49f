using InSimDotNet.Out;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace LFSReader
{
    /// <summary>
    /// BeamNG sends OutGauge and its MotionSim packets ("BNG1") to the same port: OutGauge packets
    /// become LatestData, MotionSim packets LastMotionSim.
    /// </summary>
    public class OutGaugeDataReaderBeamNG : OutGaugeDataReader
    {
        public OutGaugeDataReaderBeamNG(int port) : base(port)
        {
        }

        public BeamNGMotionSim? LastMotionSim { get; private set; }

        public override OutGaugeEventArgs Convert(byte[] data)
        {
            if (data != null && data.Length >= 4 && Encoding.ASCII.GetString(data, 0, 4) == BeamNGMotionSim.Magic)
            {
                if (data.Length < Marshal.SizeOf(typeof(BeamNGMotionSim)))
                    throw new ArgumentException("MotionSim packet too short", nameof(data));
                var gch = GCHandle.Alloc(data, GCHandleType.Pinned);
                try
                {
                    LastMotionSim = (BeamNGMotionSim)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(BeamNGMotionSim));
                }
                finally
                {
                    gch.Free();
                }
                return LatestData;
            }
            return base.Convert(data);
        }
    }

    /// <summary>
    /// BeamNG's MotionSim packet: "BNG1", then position, velocity, acceleration, up vector,
    /// orientation (roll, pitch, yaw) and their rates and accelerations, all floats.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BeamNGMotionSim
    {
        public const string Magic = "BNG1";

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] magic;
        public float posX, posY, posZ;
        public float velX, velY, velZ;
        public float accX, accY, accZ;
        public float upVecX, upVecY, upVecZ;
        public float rollPos, pitchPos, yawPos;
        public float rollVel, pitchVel, yawVel;
        public float rollAcc, pitchAcc, yawAcc;
    }

    /// <summary>
    /// What the BeamNG reader adds to each OutGauge sample.
    /// </summary>
    public struct simhub_t
    {
        public BeamNGMotionSim MotionSimData;
    }
}
