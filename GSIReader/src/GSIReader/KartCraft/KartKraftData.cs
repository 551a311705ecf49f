namespace GSIReader.KartCraft
{
    /// <summary>
    /// The motion section of a frame as published: attitude in degrees, acceleration in g,
    /// velocity in m/s, and the wheels.
    /// </summary>
    public class KKMotion
    {
        public float Pitch { get; set; }
        public float Roll { get; set; }
        public float Yaw { get; set; }
        public float AccelerationX { get; set; }
        public float AccelerationY { get; set; }
        public float AccelerationZ { get; set; }
        public float VelocityX { get; set; }
        public float VelocityY { get; set; }
        public float VelocityZ { get; set; }
        public WheelsArray[] WheelsArray { get; set; }
    }

    /// <summary>
    /// The dash section of a frame as published: speed in m/s, pedals from 0 to 1, lap times in
    /// seconds.
    /// </summary>
    public class KKDash
    {
        public float Speed { get; set; }
        public float Rpm { get; set; }
        public int Gear { get; set; }
        public int Pos { get; set; }
        public int LapCount { get; set; }
        public float BestLap { get; set; }
        public float LastLap { get; set; }
        public float CurrentLap { get; set; }
        public float Throttle { get; set; }
        public float Brake { get; set; }
    }
}
