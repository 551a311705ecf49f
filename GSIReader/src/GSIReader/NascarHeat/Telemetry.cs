/*
 * Defines the object shape that NascarHeatReader fills from JSON and the managers read. Json.NET
 * binds members by name, so renaming any member changes the JSON key it binds to; spellings such
 * as ValocityZ, Cluth and RollAcelleration are keys as they stand. Telemetry holds session values
 * plus two nested parts: CarComponentStatus, with temperatures, fuel and per-tyre status, and
 * TelemetryCarPacket, with four Wheel entries. The managers read the wheel entries in front-left,
 * front-right, rear-left, rear-right order.
 */
using GameReaderCommon;

namespace GSIReader.NascarHeat {
    public class MotionValues {
        /// <summary>
        /// The managers convert the angles from radians to degrees and flip the signs of pitch,
        /// roll, heave and surge.
        /// </summary>
        public float PositionX, PositionY, PositionZ;
        public float Yaw, Pitch, Roll;
        public float VelocityX, VelocityY, ValocityZ;
        public float AccelerationX, AccelerationY, AccelerationZ;
        public float PitchVelocity, YawVelocity, RollVelocity;
        public float PitchAcceleration, YawAcceleration, RollAcelleration;
    }

    public class CarComponentStatus {
        /// <summary>
        /// The managers index TireStatus 0 to 3 as front left, front right, rear left and rear
        /// right.
        /// </summary>
        public float OilTemp; // degrees Fahrenheit
        public float water_temp; // degrees Fahrenheit
        public float FuelLiters;
        public float EstimatedFuelPerLapLiters;
        public float[] DamageAmount;
        public TireStatus[] TireStatus;
    }

    public class Telemetry {
        public CarComponentStatus CarComponentStatus;
        public TelemetryCarPacket LCarPacket;
        public float FuelCapacity { get; internal set; }

        public float FuelCapacityLiters { get; internal set; }

        public string TrackFullName;
        public float TrackLength;
        public string TrackName;
        public string TrackLocation;
        public string DriverName;
        public float ElapsedLapTime;
        public int CurrentLap;
        public int Place;
        public float FastestLap;
        public float LastLapTime;
        public float TimeFromLeader;
        public bool IsPitOpen;
        public TelemetryDriverStatus DriverStatus;
        public bool HasFinishedStage;
        public float Brake;
        public float Cluth;
        public float Throttle;
        public bool IsPaused;
        /// <summary>
        /// Initialized here, so it stays non-null when the JSON omits it.
        /// </summary>
        public MotionValues MotionValues = new MotionValues();
    }

    public class TelemetryPoint3D {
        public double x { get; set; } = 0.0;
        public double y { get; set; } = 0.0;
        public double z { get; set; } = 0.0;
    }

    public class Q {
        public double x { get; set; } = 0.0;
        public double y { get; set; } = 0.0;
        public double z { get; set; } = 0.0;
        public double w { get; set; } = 0.0;
    }

    /// <summary>
    /// ModelF, RigidbodyF and F share the same shape: a position, a pad and a quaternion.
    /// </summary>
    public class ModelF {
        public TelemetryPoint3D pos { get; set; } // vector3f
        public int pad { get; set; } = 0;
        public Q q { get; set; } // quaternion
    }

    public class RigidbodyF {
        public TelemetryPoint3D pos { get; set; } // vector3f
        public int pad { get; set; } = 0;
        public Q q { get; set; } // quaternion
    }

    public class F {
        public TelemetryPoint3D pos { get; set; } // vector3f
        public int pad { get; set; } = 0;
        public Q q { get; set; } // quaternion
    }

    public class Wheel {
        public F f { get; set; }
        public double skid_amount { get; set; } = 0.0;
        public double speed { get; set; } = 0.0;
        public int wheel_flags { get; set; } = 0;
        public TelemetrySurfaceType surface { get; set; }
        public double lat_terrain_speed { get; set; } = 0.0;
        public double lon_terrain_speed { get; set; } = 0.0;
        public double brake_pressure { get; set; } = 0.0;
        public double wheel_speed_diff { get; set; } = 0.0;
        public double wheel_slip { get; set; } = 0.0;
        /// <summary>
        /// The manager divides the change in this value between packets by their time gap to get
        /// suspension velocity.
        /// </summary>
        public double wheel_vert_pressure { get; set; } = 0.0;
    }

    public class TelemetryCarPacket {
        public ModelF model_f { get; set; }

        public RigidbodyF rigidbody_f { get; set; }

        public TelemetryPoint3D velocity { get; set; }

        public Wheel wheel_lf { get; set; }

        public Wheel wheel_rf { get; set; }

        public Wheel wheel_lr { get; set; }

        public Wheel wheel_rr { get; set; }

        /// <summary>
        /// The manager divides this by 0.92 before reporting RPM.
        /// </summary>
        public double Rpm { get; set; } = 0.0;
        public double ui_damage_redline_adjusted_rpm { get; set; } = 0.0;

        public double speed { get; set; } = 0.0;
        public double throttle { get; set; } = 0.0;
        public double steering { get; set; } = 0.0;
        public double longitude { get; set; } = 0.0;
        public int gear { get; set; } = 0;
        public int status_flags { get; set; } = 0;
        public int cur_lap { get; set; } = 0;
        public int place { get; set; } = 0;
        public double alpha { get; set; } = 0.0; // slip angle
        public double draft_gauge { get; set; } = 0.0;
        public double draft_ahead_pct { get; set; } = 0.0;

        public double engine_load { get; set; } = 0.0;
        public double transwhine_in_RPM { get; set; } = 0.0;
        public double transwhine_out_RPM { get; set; } = 0.0;
        public double transwhine_load { get; set; } = 0.0;

        public bool IsPaused { get; set; } = false;

        /// <summary>
        /// Builds a new array on each call, in the order front left, front right, rear left, rear
        /// right. An entry is null if the JSON omitted that wheel.
        /// </summary>
        public Wheel[] GetWheels() {
            return new Wheel[] {
                wheel_lf,
                wheel_rf,
                wheel_lr,
                wheel_rr
            };
        }
    }
}
