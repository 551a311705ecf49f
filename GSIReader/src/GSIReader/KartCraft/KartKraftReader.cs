/*
 * Decodes each UDP datagram as a KartKraft FlatBuffers Frame and keeps the latest Motion,
 * Dashboard and Session structs seen. It then turns the frame into KartKraftData by serialising it
 * to JSON and deserialising into the plain classes below, which are matched by property name.
 */
using FlatBuffers;
using GameReaderCommon;
using GameReaderCommon.UDP;
using Newtonsoft.Json;
using System;

namespace GSIReader.KartCraft
{
    public class KartKraftReader : UDPTelemetryReaderBase<KartKraftData>
    {
        public global::KartKraft.Motion? LastMotion = null;
        public global::KartKraft.Dashboard? LastDash = null;
        public global::KartKraft.Session? LastSession = null;
        public KartKraftReader(int port) : base(port)
        {
        }

        public override KartKraftData Convert(byte[] data)
        {
            global::KartKraft.Frame frame = global::KartKraft.Frame.GetRootAsFrame(new ByteBuffer(data));
            // A section missing from this frame leaves the previous value in place, so each Last
            // field holds the most recent one received.
            if (frame.Motion.HasValue)
            {
                LastMotion = frame.Motion;
            }
            if (frame.Dash.HasValue)
            {
                LastDash = frame.Dash;
            }
            if (frame.Session.HasValue)
            {
                LastSession = frame.Session;
            }
            // The JSON round trip copies the frame's readable properties by name into the mutable
            // KartKraftData classes.
            return JsonConvert.DeserializeObject<KartKraftData>(JsonConvert.SerializeObject(frame));
        }
    }
    /// <summary>
    /// One wheel's entry; the manager reads Surface to flag rumble and kerbs.
    /// </summary>
    public class WheelsArray
    {
        public global::KartKraft.Surface Surface { get; set; }
        public float SlipAngle { get; set; }
    }    

    public class KKVehicleConfig
    {
        public float RpmLimit { get; set; }
        public float RpmMax { get; set; }
        public int GearMax { get; set; }
    }
    public class KartKraftData
    {
        public float Timestamp { get; set; }
        public KKMotion Motion { get; set; }
        public KKDash Dash { get; set; }
        public KKSession Session { get; set; }
        public KKVehicleConfig VehicleConfig { get; set; }
    }
    public class KKSession
    {
        public float TotalTime { get; set; }
        public float TimeLeft { get; set; }
        public int TotalLaps { get; set; }
    }
}
