using FlatBuffers;

namespace KartKraft
{
    /// <summary>
    /// One datagram of the game: a timestamp in seconds and the sections it carries this time; a section the frame lacks is null.
    /// </summary>
    public struct Frame : IFlatbufferObject
    {
        private Table __p;

        /// <summary>
        /// The first int at the buffer position is the root table's offset, relative to that
        /// position.
        /// </summary>
        public static Frame GetRootAsFrame(ByteBuffer _bb)
        {
            return new Frame().__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
        }

        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

        public Frame __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        /// <summary>
        /// An offset of 0 means the field is absent from this frame's table, and the getter then
        /// returns 0. An absent timestamp cannot be told apart from a real 0.
        /// </summary>
        public float Timestamp { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        /// <summary>
        /// A missing section gives null, so check HasValue before use. Reading .Value on a frame
        /// without it throws.
        /// </summary>
        public Motion? Motion { get { int o = __p.__offset(6); return o != 0 ? new Motion().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

        public Dashboard? Dash { get { int o = __p.__offset(8); return o != 0 ? new Dashboard().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

        public Session? Session { get { int o = __p.__offset(10); return o != 0 ? new Session().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

        public VehicleConfig? VehicleConfig { get { int o = __p.__offset(12); return o != 0 ? new VehicleConfig().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
    }

    /// <summary>
    /// Attitude in degrees, acceleration in g and velocity in m/s, in the kart's axes, and the wheels.
    /// </summary>
    public struct Motion : IFlatbufferObject
    {
        private Table __p;

        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

        public Motion __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        /// <summary>
        /// Slots 4, 6, 8 and so on follow the field order of the schema, two bytes apart. A wrong
        /// slot number silently reads another field.
        /// </summary>
        public float Pitch { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float Roll { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float Yaw { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float AccelerationX { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float AccelerationY { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float AccelerationZ { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float VelocityX { get { int o = __p.__offset(16); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float VelocityY { get { int o = __p.__offset(18); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float VelocityZ { get { int o = __p.__offset(20); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public Wheel[] WheelsArray
        {
            get
            {
                int o = __p.__offset(22);
                // A missing wheel vector gives an empty array, not null.
                if (o == 0) return new Wheel[0];
                var items = new Wheel[__p.__vector_len(o)];
                var start = __p.__vector(o);
                for (int j = 0; j < items.Length; j++)
                {
                    // Each vector entry is a 4-byte offset to a Wheel table, hence start + j * 4.
                    items[j] = new Wheel().__assign(__p.__indirect(start + j * 4), __p.bb);
                }
                return items;
            }
        }
    }

    /// <summary>
    /// Dash values: speed in m/s, pedals from 0 to 1, lap times in seconds.
    /// </summary>
    public struct Dashboard : IFlatbufferObject
    {
        private Table __p;

        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

        public Dashboard __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        public float Speed { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float Rpm { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        /// <summary>
        /// Read as a signed byte, so the value can be negative.
        /// </summary>
        public sbyte Gear { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetSbyte(o + __p.bb_pos) : (sbyte)0; } }

        public int Pos { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

        public int LapCount { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

        public float BestLap { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float LastLap { get { int o = __p.__offset(16); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float CurrentLap { get { int o = __p.__offset(18); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float Throttle { get { int o = __p.__offset(20); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float Brake { get { int o = __p.__offset(22); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }
    }

    /// <summary>
    /// Session clock in seconds and its laps.
    /// </summary>
    public struct Session : IFlatbufferObject
    {
        private Table __p;

        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

        public Session __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        public float TotalTime { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float TimeLeft { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public int TotalLaps { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
    }

    /// <summary>
    /// Engine and gearbox limits of the kart.
    /// </summary>
    public struct VehicleConfig : IFlatbufferObject
    {
        private Table __p;

        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

        public VehicleConfig __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        public float RpmLimit { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public float RpmMax { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }

        public int GearMax { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
    }

    /// <summary>
    /// The surface under a wheel and its slip angle in degrees.
    /// </summary>
    public struct Wheel : IFlatbufferObject
    {
        private Table __p;

        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

        public Wheel __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        /// <summary>
        /// The surface is read as a single byte. An absent field gives Surface.None.
        /// </summary>
        public Surface Surface { get { int o = __p.__offset(4); return o != 0 ? (Surface)__p.bb.Get(o + __p.bb_pos) : Surface.None; } }

        public float SlipAngle { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }
    }
}
