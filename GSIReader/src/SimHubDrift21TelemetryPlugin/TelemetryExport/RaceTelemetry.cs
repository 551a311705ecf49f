/*
 * Per-frame vehicle telemetry: engine, gear, per-wheel tire load and slip, suspension travel,
 * linear and angular motion, and yaw, pitch and roll. Every field is a four-byte int or float, so
 * the packed record is 160 bytes, and CharSet.Unicode changes nothing because there are no
 * strings.
 */
using System.Runtime.InteropServices;


namespace SimHubDrift21TelemetryPlugin.TelemetryExport
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct RaceTelemetry
    {
        // Engine Dynamics
        public int EngineRpm;
        public float EnginePower;
        public float EngineTorque;

        // Transmission
        public int TransmissionGear;
        public int TransmissionRpm;

        // Tire Telemetry - Normalized Load (was TireRotationPitch)
        public float TireNormalizedLoad_FrontLeft;
        public float TireNormalizedLoad_FrontRight;
        public float TireNormalizedLoad_BackLeft;
        public float TireNormalizedLoad_BackRight;

        // Tire Grip and Contact Dynamics
        public float TireSlipRatio_FrontLeft;
        public float TireSlipRatio_FrontRight;
        public float TireSlipRatio_BackLeft;
        public float TireSlipRatio_BackRight;

        /// <summary>
        /// Slip angles are in radians, as are the three orientation values at the end.
        /// </summary>
        public float TireSlipAngleRadians_FrontLeft;
        public float TireSlipAngleRadians_FrontRight;
        public float TireSlipAngleRadians_BackLeft;
        public float TireSlipAngleRadians_BackRight;

        public float TireSlipVelocity_FrontLeft;
        public float TireSlipVelocity_FrontRight;
        public float TireSlipVelocity_BackLeft;
        public float TireSlipVelocity_BackRight;

        // Suspension Telemetry
        public float SuspensionTravel_FrontLeft;
        public float SuspensionTravel_FrontRight;
        public float SuspensionTravel_BackLeft;
        public float SuspensionTravel_BackRight;

        // Vehicle Motion - Linear
        public float Acceleration_X;
        public float Acceleration_Y;
        public float Acceleration_Z;

        /// <summary>
        /// Velocity follows acceleration in the same X, Y, Z order; reordering any field shifts
        /// every later offset.
        /// </summary>
        public float Velocity_X;
        public float Velocity_Y;
        public float Velocity_Z;

        // Vehicle Motion - Angular
        public float AngularAcceleration_X;
        public float AngularAcceleration_Y;
        public float AngularAcceleration_Z;

        public float AngularVelocity_X;
        public float AngularVelocity_Y;
        public float AngularVelocity_Z;

        // Orientation (Yaw, Pitch, Roll)
        public float YawRadians;
        public float PitchRadians;
        public float RollRadians;
    }
}
