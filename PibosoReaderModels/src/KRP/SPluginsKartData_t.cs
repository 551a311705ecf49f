namespace PibosoReader.Models.KRP
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Kart layout differs from the bike ones: four wheels and separate steer and brake inputs, so
    /// the bike structs cannot be reused for it.
    /// </summary>
    public struct SPluginsKartData_t
    {
        public int m_iRPM;                     // alias TACHO, in rpm
        public float m_fCylinderHeadTemperature;                       // alias TEMPERATURE, in degrees celsius
        public float m_fWaterTemperature;
        public int m_iGear;                    // alias GEARPOS, current gear
        public float m_fFuel;                                    // litres
        public float m_fSpeedometer;           // alias SPEED, in m/s
        public float m_fPosX;                                    // world position in meters
        public float m_fPosY;                                    // world position in meters
        public float m_fPosZ;                                    // world position in meters
        public float m_fVelocityX;                               // world velocity in m/s
        public float m_fVelocityY;                               // world velocity in m/s
        public float m_fVelocityZ;                               // world velocity in m/s
        public float m_fAccelerationX;                           // world acceleration in m/s2
        public float m_fAccelerationY;                           // world acceleration in m/s2
        public float m_fAccelerationZ;                           // world acceleration in m/s2
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Vector[] m_aafRot;     // pitch yaw heave
        public float m_fYaw;                                     // alias HEADING, radians
        public float m_fPitch;                                   // alias PITCH, radians
        public float m_fRoll;                                    // alias ROLL, radians
        public float m_fYawVelocity;                             // radians/s
        public float m_fPitchVelocity;                           // radians/s
        public float m_fRollVelocity;                            // radians/s
        public float m_fInputSteer;                              // -1.0 to +1.0 normalized steering
        public float m_fInputThrottle;                           // 0.0 to 1.0 normalized pedal
        public float m_fInputBrake;                              // 0.0 to 1.0 normalized brake pedal
        public float m_fInputFrontBrakes;                        // 0.0 to 1.0 normalized front brake pedal
        public float m_fInputClutch;                             // 0.0 to 1.0 normalized clutch pedal position
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_afWheelSpeed;          // radians per second
        /// <summary>
        /// One material code per wheel, four wheels.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] m_aiWheelMaterial;         // 0 - Tarmac, 1- Grass, 2- Dirt, 3- Gravel, 4- Sand, etc.
        public float m_fSteerTorque;                            // alias SWA_TORQUE, Steering torque applied by sim, in Newton meters
    }
}
