using System.Runtime.InteropServices;

namespace LFSReader
{
    /// <summary>
    /// The datagram that the BeamNG extension installed by BeamNgExtraManagerInstaller sends: a
    /// "magic" text and check value that mark it, the vehicle's names, then the values the reader
    /// reads, in this order (little-endian, packed).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BeamNgManagerExtraTelemetry
    {
        /// <summary>
        /// The field order and every SizeConst fix the byte offset of all later fields, so they
        /// have to match the sender exactly.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] magic;
        public int check;

        /// <summary>
        /// Names are fixed 64, 64 and 128 byte fields, and their text is read through the
        /// GetVehicle* helpers.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] vehicleName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] vehicleModel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] vehicleConfig;

        public float speed;
        public float rpm;
        public float max_rpm;
        public int gear;
        public int max_gears;
        public float turbo;
        public float fuelVolume;
        public float fuelCapacity;
        public float oilTemp;
        public float waterTemp;
        public int ignitionOn;
        /// <summary>
        /// This is the only 8-byte field here. With Pack = 1 no padding is inserted before or after
        /// it.
        /// </summary>
        public double gearboxGrinding;

        public float input_throttle;
        public float input_brake;
        public float input_clutch;
        public float input_parkingBrake;

        public int light_Abs;
        public int light_TC;
        public int light_Signal_L;
        public int light_Signal_R;
        public int light_EngineRunning;

        /// <summary>
        /// World-frame vectors. The manager projects vel onto forwardVec and upVec to get the
        /// car-local speeds.
        /// </summary>
        public float velX, velY, velZ;
        public float accX, accY, accZ;
        public float upVecX, upVecY, upVecZ;
        public float forwardVecX, forwardVecY, forwardVecZ;
        public float rollPos, pitchPos, yawPos;

        public float suspension_velocity_fl, suspension_velocity_fr, suspension_velocity_rl, suspension_velocity_rr;
        public float wheel_slip_fl, wheel_slip_fr, wheel_slip_rl, wheel_slip_rr;
        public float wheel_RPS_fl, wheel_RPS_fr, wheel_RPS_rl, wheel_RPS_rr;
        public float wheel_speed_fl, wheel_speed_fr, wheel_speed_rl, wheel_speed_rr;
        public int wheel_contactMaterial_fl, wheel_contactMaterial_fr, wheel_contactMaterial_rl, wheel_contactMaterial_rr;
        public int wheel_isRubberTire_fl, wheel_isRubberTire_fr, wheel_isRubberTire_rl, wheel_isRubberTire_rr;
        public float brake_surfaceTemperature_fl, brake_surfaceTemperature_fr, brake_surfaceTemperature_rl, brake_surfaceTemperature_rr;
    }
}
