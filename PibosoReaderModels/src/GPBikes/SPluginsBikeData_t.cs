namespace PibosoReader.Models.GPBikes
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Field order and the array sizes must match the simulator's shared memory layout exactly, or
    /// every later field is read at the wrong offset.
    /// </summary>
    public struct SPluginsBikeData_t
    {
        public int m_iRPM;                     // alias TACHO, in rpm
        public float m_fEngineTemperature;                       // lt.deg.C
        public float m_fWaterTemperature;                        // lt.deg.C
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
        public Vector[] m_aafRot;     // pitch yaw roll
        public float m_fYaw;                                     // radians
        public float m_fPitch;                                   // radians
        public float m_fRoll;                                    // radians
        public float m_fYawVelocity;                             // radians/s
        public float m_fPitchVelocity;                           // radians/s
        public float m_fRollVelocity;                            // radians/s
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] m_afSuspLength;              // meters
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] m_afSuspVelocity;            // meters per second
        public int m_iCrashed;
        public float m_fSteer;                                  // -1.0 to +1.0 normalized steering
        public float m_fInputThrottle;                           // 0.0 to 1.0 normalized pedal
        public float m_fThrottle;                                // 0.0 to 1.0 normalized PHYSICS pedal
        public float m_fFrontBrake;                              // 0.0 to 1.0 normalized front brake pedal
        public float m_fRearBrake;                               // 0.0 to 1.0 normalized rear brake pedal
        public float m_fClutch;                                  // 0.0 to 1.0 normalized clutch pedal position
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] m_afWheelSpeed;          // rad/s
        /// <summary>
        /// One material code per wheel, front first then rear; the manager reads only these two
        /// entries.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public int[] m_aiWheelMaterial; // Road 0, Grass 1, Sand 2, Gravel 3, Normal Verges 4, Tarmac Verges 5, Patchy Grass 6, Cobbled 7, Concrete 8, Sand Verge 9, Track limits 10
        public float m_fSteerTorque;                            // Steering torque applied by sim, in Newton meters
        public int m_iPitLimiter;                  // 0 = Off, 1 = On
        public int m_iECUMode;                     // -1 = N/A, 0 = Mode 1, 1 = Mode 2, 2 = Mode 3, 3 = Mode 4, etc.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public char[] m_szEngineMapping;          // Current Mapping N = Normal, U = Used, S = Safe()
        public int m_iTractionControl;            // -1 = N/A, 0 = Problem with Mapping, 1 = Off, 2 = Mode 1, 3 = Mode 2, 4 = Mode 3, 5 = Mode 4, etc.
        public int m_iEngineBraking;              // -1 = N/A, 0 = Problem with Mapping, 1 = Off, 2 = Mode 1, 3 = Mode 2, 4 = Mode 3, 5 = Mode 4, etc.
        public int m_iAntiWheeling;               // -1 = N/A, 0 = Problem with Mapping, 1 = Off, 2 = Mode 1, 3 = Mode 2, 4 = Mode 3, 5 = Mode 4, etc.
        /// <summary>
        /// Two codes are listed as 1 here; the value is not read by the manager.
        /// </summary>
        public int m_iECUState;                    // -1 = N/A, 0 = Off, 1 = Mode 1, 1 = Mode 2, 2 = Mode 3, 3 = Mode 4, etc.
    }
}
