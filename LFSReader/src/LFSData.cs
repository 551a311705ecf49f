/*
 * Combines one OutGauge dashboard packet with matching OutSim motion data into a single sample, on
 * top of the OutGauge fields copied by the base class. Motion can come from the classic OutSim
 * event or from an OutSim 2 pack. InSim lap, status and SPX packets and their timestamps are
 * attached through the settable properties.
 */
using InSimDotNet.Out;
using InSimDotNet.Packets;
using LFSReader.LFS;
using System;
using System.Collections.Generic;

namespace LFSReader
{
    public class LFSData : OutGaugeEventArgsEx<object>
    {
        /// <summary>
        /// Starts empty rather than null, so lookups by the int key need no null check.
        /// </summary>
        public Dictionary<int, IsInfos<IS_SPX>> Spx { get; internal set; } = new Dictionary<int, IsInfos<IS_SPX>>();

        public LFSData(OutGaugeEventArgs source, OutSimEventArgs outsim) : base(source)
        {
            // Without OutSim data the motion properties keep their defaults, and ID stays the
            // OutGauge ID set by the base constructor.
            if (outsim != null)
            {
                AngVel = outsim.AngVel;
                Heading = outsim.Heading;
                Pitch = outsim.Pitch;
                Roll = outsim.Roll;
                Accel = outsim.Accel;
                Vel = outsim.Vel;
                Pos = outsim.Pos;
                // Replaces the OutGauge ID copied by the base with the OutSim one.
                ID = outsim.ID;
            }
        }
        public LFSData(OutGaugeEventArgs source, OutSimPack2 outsim) : base(source)
        {
            AngVel = outsim.OSMain.AngVel;
            Heading = outsim.OSMain.Heading;
            Pitch = outsim.OSMain.Pitch;
            Roll = outsim.OSMain.Roll;
            Accel = outsim.OSMain.Accel;
            Vel = outsim.OSMain.Vel;
            Pos = outsim.OSMain.Pos;
            ID = outsim.ID;
            // The whole pack is kept, so fields beyond OSMain stay reachable.
            OutSim2 = outsim;
        }

        public LFSData()
        {

        }

        public OutSimPack2 OutSim2;

        public InSimDotNet.Vector AngVel { get; set; }
        public float Heading { get; set; }
        public float Pitch { get; set; }
        public float Roll { get; set; }
        public InSimDotNet.Vector Accel { get; set; }
        public InSimDotNet.Vector Vel { get; set; }
        public InSimDotNet.Vec Pos { get; set; }
        public IS_LAP LapData { get; set; }
        public IS_STA StatusData { get; set; }

        /// <summary>
        /// Nullable, so null can mean that no time has been stored.
        /// </summary>
        public DateTime? LapDataReceivedAt { get; set; }

        public DateTime? LastConnTime { get; set; }

        public DateTime PacketTime { get; set; }
    }
}
