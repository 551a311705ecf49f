using InSimDotNet;
using InSimDotNet.Out;
using InSimDotNet.Packets;

using LFSReader.LFS;

using System;
using System.Collections.Generic;

namespace LFSReader
{
    /// <summary>
    /// Settable copy of the library's OutGauge event data. It lets readings be stored, built
    /// without a packet, and extended through AdditionalData.
    /// </summary>
    public class OutGaugeEventArgsEx<T>
    {
        public OutGaugeEventArgsEx(OutGaugeEventArgs source)
        {
            Display1 = source.Display1;
            Clutch = source.Clutch;
            Brake = source.Brake;
            Throttle = source.Throttle;
            ShowLights = source.ShowLights;
            DashLights = source.DashLights;
            OilTemp = source.OilTemp;
            OilPressure = source.OilPressure;
            Display2 = source.Display2;
            Fuel = source.Fuel;
            Turbo = source.Turbo;
            RPM = source.RPM;
            Speed = source.Speed;
            PLID = source.PLID;
            Gear = source.Gear;
            Flags = source.Flags;
            Car = source.Car;
            Time = source.Time;
            EngTemp = source.EngTemp;
            ID = source.ID;
        }
        public OutGaugeEventArgsEx() { }

        public T AdditionalData
        {
            get;
            set;
        }

        public float Brake
        {
            get;
            set;
        }

        public string Car
        {
            get;
            set;
        }

        public float Clutch
        {
            get;
            set;
        }

        public DashLightFlags DashLights
        {
            get;
            set;
        }

        public string Display1
        {
            get;
            set;
        }

        public string Display2
        {
            get;
            set;
        }

        public float EngTemp
        {
            get;
            set;
        }

        public OutGaugeFlags Flags
        {
            get;
            set;
        }

        public float Fuel
        {
            get;
            set;
        }

        public byte Gear
        {
            get;
            set;
        }

        public int ID
        {
            get;
            set;
        }

        public float OilPressure
        {
            get;
            set;
        }

        public float OilTemp
        {
            get;
            set;
        }

        public byte PLID
        {
            get;
            set;
        }

        public float RPM
        {
            get;
            set;
        }

        public DashLightFlags ShowLights
        {
            get;
            set;
        }

        public float Speed
        {
            get;
            set;
        }

        public float Throttle
        {
            get;
            set;
        }

        public TimeSpan Time
        {
            get;
            set;
        }

        public float Turbo
        {
            get;
            set;
        }
    }
    public class LFSData : OutGaugeEventArgsEx<object>
    {
        /// <summary>
        /// With a null outsim the motion fields keep their defaults and ID stays the OutGauge ID.
        /// </summary>
        public LFSData(OutGaugeEventArgs source, OutSimEventArgs outsim) : base(source)
        {
            if (outsim != null)
            {
                AngVel = outsim.AngVel;
                Heading = outsim.Heading;
                Pitch = outsim.Pitch;
                Roll = outsim.Roll;
                Accel = outsim.Accel;
                Vel = outsim.Vel;
                Pos = outsim.Pos;
                // When OutSim data is present, its ID replaces the one copied from OutGauge.
                ID = outsim.ID;
            }
        }
        /// <summary>
        /// Here outsim must not be null, since its OSMain is read directly. The full packet is also
        /// kept in OutSim2.
        /// </summary>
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

            OutSim2 = outsim;
        }
        public LFSData() { }

        public Vector AngVel { get; set; }

        public float Heading { get; set; }
        public float Pitch { get; set; }
        public float Roll { get; set; }

        public Vector Accel { get; set; }

        public Vector Vel { get; set; }

        public Vec Pos { get; set; }

        public IS_LAP LapData { get; set; }
        public OutSimPack2 OutSim2;

        public IS_STA StatusData { get; set; }

        public DateTime? LapDataReceivedAt { get; set; }

        public DateTime? LastConnTime { get; set; }

        public DateTime PacketTime { get; set; }

        /// <summary>
        /// Keyed by int, and each entry keeps the time it was received.
        /// </summary>
        public Dictionary<int, IsInfos<IS_SPX>> Spx { get; internal set; } = new Dictionary<int, IsInfos<IS_SPX>>();
    }

    /// <summary>
    /// Settable copy of OutSim event data, including its timestamp.
    /// </summary>
    public class OutSimEventArgsEx
    {
        public OutSimEventArgsEx(OutSimEventArgs outsim)
        {
            Time = outsim.Time;
            AngVel = outsim.AngVel;
            Heading = outsim.Heading;
            Pitch = outsim.Pitch;
            Roll = outsim.Roll;
            Accel = outsim.Accel;
            Vel = outsim.Vel;
            Pos = outsim.Pos;
            ID = outsim.ID;
        }
        public OutSimEventArgsEx() { }

        public TimeSpan Time { get; set; }

        public Vector AngVel { get; set; }

        public float Heading { get; set; }
        public float Pitch { get; set; }
        public float Roll { get; set; }

        public Vector Accel { get; set; }

        public Vector Vel { get; set; }

        public Vec Pos { get; set; }

        public int ID { get; set; }
    }
}
