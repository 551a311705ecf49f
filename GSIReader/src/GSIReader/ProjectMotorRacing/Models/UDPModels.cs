using GSIReader.ProjectMotorRacing.Marshaller;

namespace GSIReader.ProjectMotorRacing.Models
{
    // The game's UDP packets, read by UdpMarshaller field by field in declaration order after the
    // packet header (type byte, version ushort). Strings and variable arrays carry their length
    // as noted on each field. Units: metres, seconds, m/s, radians, pascal, degrees Celsius.

    public class UDPVector3
    {
        public float x;
        public float y;
        public float z;
    }

    public class UDPQuaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;
    }

    /// <summary>
    /// The session: track and layout names, session name, lap or time limit, conditions.
    /// </summary>
    public class UDPRaceInfo
    {
        [LengthPrefixedString]
        public string m_track;
        [LengthPrefixedString]
        public string m_layout;
        [LengthPrefixedString]
        public string m_session;
        public float m_layoutLength;
        /// <summary>1 when m_duration is a number of laps, else it is a time in seconds.</summary>
        public byte m_isLaps;
        public float m_duration;
        public float m_trackTemperature;
    }

    /// <summary>
    /// Race state of one participant; m_currentSectorTimes holds m_numSectors split times of the
    /// lap being driven.
    /// </summary>
    public class UDPParticipantRaceState
    {
        public uint m_vehicleId;
        public byte m_isPlayer;
        [LengthPrefixedString]
        public string m_driverName;
        [LengthPrefixedString]
        public string m_vehicleName;
        [LengthPrefixedString]
        public string m_vehicleClass;
        public int m_racePos;
        public int m_currentLap;
        public float m_currentLapTime;
        public float m_bestLapTime;
        public float m_lapProgress;
        public int m_currentSector;
        public byte m_inPits;
        public uint m_flags;
        public byte m_numSectors;
        [CollectionSizeHeader(nameof(m_numSectors))]
        [DefaultArrayLength(3)]
        public float[] m_currentSectorTimes;
    }

    /// <summary>
    /// What the reader keeps from a participant's laps: the last lap's time and splits and the
    /// splits of the best lap.
    /// </summary>
    public class UDPParticipantRaceStateExtra
    {
        public float LastLapTime;
        public float[] LastLapSectorTimes;
        public float[] BestLapSectorTimes;
    }

    public class UDPGeneral
    {
        public byte m_absActive;
    }

    public class UDPInput
    {
        public float m_accelerator;
        public float m_brake;
        public float m_clutch;
        public float m_handbrake;
        /// <summary>-1 reverse, 0 neutral, then the forward gears.</summary>
        public int m_gear;
    }

    public class UDPSetup
    {
        public float m_absLevel;
        public float m_tcsLevel;
        /// <summary>0 is all rear, 1 all front.</summary>
        public float m_brakeBias;
    }

    public class UDPConstant
    {
        public float m_engineMaxRPM;
        public float m_engineMaxBoost;
        public float m_fuelCapacity;
        public byte m_numberOfForwardGears;
    }

    public class UDPGear
    {
        public float m_upshiftRPM;
    }

    public class UDPDrivetrain
    {
        public float m_engineRPM;
        public float m_engineTorque;
        public float m_engineTurboBoostPressure;
        public float m_fuelRemaining;
        public byte m_engineRunning;
        public byte m_tractionControlActive;
        public byte m_speedLimiterActive;
        [LengthPrefixedArray]
        public UDPGear[] m_gear;
    }

    /// <summary>
    /// World position and orientation; velocities and acceleration in the car's local space.
    /// </summary>
    public class UDPChassis
    {
        public UDPVector3 m_posWS;
        public UDPQuaternion m_quat;
        public UDPVector3 m_velocityLS;
        public UDPVector3 m_angularVelocityLS;
        public UDPVector3 m_accelerationLS;
        public float m_forwardSpeed;
        public float m_overallSpeed;
    }

    /// <summary>
    /// One wheel; m_tread holds the inner, middle and outer tread temperatures.
    /// </summary>
    public class UDPWheel
    {
        public float m_pressure;
        public float m_brake;
        public float m_carcass;
        public UDPVector3 m_tread;
        public float m_angVel;
        public float m_linearSpeed;
        public float m_slipRatio;
        public float m_damperVelocity;
        public int m_contactMaterialHash;
    }

    /// <summary>
    /// Telemetry of one vehicle.
    /// </summary>
    public class UDPVehicleTelemetry
    {
        public uint m_vehicleId;
        public UDPGeneral m_general;
        public UDPInput m_input;
        public UDPSetup m_setup;
        public UDPConstant m_constant;
        public UDPDrivetrain m_drivetrain;
        public UDPChassis m_chassis;
        [LengthPrefixedArray]
        [DefaultArrayLength(4)]
        public UDPWheel[] m_wheels;

        /// <summary>
        /// A sum of values that move while the car is driven (position, speed, engine, pedals);
        /// it stays the same while the game is paused.
        /// </summary>
        public double GetActivitySum()
        {
            return (double)m_chassis.m_posWS.x + m_chassis.m_posWS.y + m_chassis.m_posWS.z + m_chassis.m_overallSpeed
                + m_drivetrain.m_engineRPM + m_input.m_accelerator + m_input.m_brake + m_input.m_clutch;
        }
    }

    public static class WheelMaterialExtensions
    {
        public static bool IsGrassOrGravel(this WheelMaterial material)
        {
            switch (material)
            {
                case WheelMaterial.GRASS_CSM:
                case WheelMaterial.GRV_CSM:
                case WheelMaterial.SAND_CSM:
                case WheelMaterial.DIRT_CSM:
                case WheelMaterial.BDIRT_CSM:
                case WheelMaterial.RSAND1_CSM:
                case WheelMaterial.RSAND2_CSM:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsRumbleStrip(this WheelMaterial material)
        {
            switch (material)
            {
                case WheelMaterial.RMBL_CSM:
                case WheelMaterial.RMBM_CSM:
                case WheelMaterial.RMBH_CSM:
                case WheelMaterial.H1RMBL_CSM:
                case WheelMaterial.RUBRMBL_CSM:
                    return true;
                default:
                    return false;
            }
        }
    }
}
