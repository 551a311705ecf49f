using System;
using System.Numerics;
using System.Runtime.InteropServices;
using GameReaderCommon;

namespace LorvoTro.WRC23
{
    /// <summary>
    /// The "SESU" datagram of the wrc_simhub structure, sent on every physics update: the header,
    /// then the channels in this order, unpadded.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.None, Pack = 1)]
    public struct WRC23SessionUpdate : CMPacketBase
    {
        public WRC23Header header; // 17 (14 used)

        // shift lights and gearbox
        public float shiftlights_rpm_start;
        public float shiftlights_rpm_end;
        public byte vehicle_gear_index;
        public byte vehicle_gear_index_neutral;
        public byte vehicle_gear_index_reverse;
        public byte vehicle_gear_maximum;
        public float vehicle_engine_rpm_max;
        public float vehicle_engine_rpm_idle;
        public float vehicle_engine_rpm_current;
        public float vehicle_transmission_speed; // m/s

        // world position, velocity (m/s) and acceleration (m/s²), Y up
        public float vehicle_position_x;
        public float vehicle_position_y;
        public float vehicle_position_z;
        public float vehicle_velocity_x;
        public float vehicle_velocity_y;
        public float vehicle_velocity_z;
        public float vehicle_acceleration_x;
        public float vehicle_acceleration_y;
        public float vehicle_acceleration_z;

        // orientation: unit vectors of the car's axes in world space
        public float vehicle_left_direction_x;
        public float vehicle_left_direction_y;
        public float vehicle_left_direction_z;
        public float vehicle_forward_direction_x;
        public float vehicle_forward_direction_y;
        public float vehicle_forward_direction_z;
        public float vehicle_up_direction_x;
        public float vehicle_up_direction_y;
        public float vehicle_up_direction_z;

        // wheels: hub position (m), hub velocity (m/s), contact patch forward speed (m/s)
        public float vehicle_hub_position_bl;
        public float vehicle_hub_position_br;
        public float vehicle_hub_position_fl;
        public float vehicle_hub_position_fr;
        public float vehicle_hub_velocity_bl;
        public float vehicle_hub_velocity_br;
        public float vehicle_hub_velocity_fl;
        public float vehicle_hub_velocity_fr;
        public float vehicle_cp_forward_speed_bl;
        public float vehicle_cp_forward_speed_br;
        public float vehicle_cp_forward_speed_fl;
        public float vehicle_cp_forward_speed_fr;
        public float vehicle_brake_temperature_bl; // celsius
        public float vehicle_brake_temperature_br;
        public float vehicle_brake_temperature_fl;
        public float vehicle_brake_temperature_fr;

        // driver inputs, 0..1
        public float vehicle_throttle;
        public float vehicle_brake;
        public float vehicle_clutch;
        public float vehicle_handbrake;
        public float vehicle_steering;
        public byte vehicle_cluster_abs;

        // stage
        public float stage_current_time; // seconds
        public double stage_current_distance; // metres
        public double stage_length;
        public float stage_progress; // 0..1
        public float stage_result_time;
        public byte stage_result_status; // ResultStatus
        public byte stage_shakedown;

        // ids, see IDsModel.IDDescription
        public ushort vehicle_id;
        public ushort location_id;
        public ushort route_id;

        public float cmWorldSpeedX => vehicle_velocity_x;
        public float cmWorldSpeedY => vehicle_velocity_y;
        public float cmWorldSpeedZ => vehicle_velocity_z;

        public float sSuspensionVelocityFrontLeft => vehicle_hub_velocity_fl;
        public float sSuspensionVelocityFrontRight => vehicle_hub_velocity_fr;
        public float sSuspensionVelocityRearLeft => vehicle_hub_velocity_bl;
        public float sSuspensionVelocityRearRight => vehicle_hub_velocity_br;

        public float sWheelSpeedFrontLeft => vehicle_cp_forward_speed_fl;
        public float sWheelSpeedFrontRight => vehicle_cp_forward_speed_fr;
        public float sWheelSpeedRearLeft => vehicle_cp_forward_speed_bl;
        public float sWheelSpeedRearRight => vehicle_cp_forward_speed_br;

        private Vector3 Right => -new Vector3(vehicle_left_direction_x, vehicle_left_direction_y, vehicle_left_direction_z);
        private Vector3 Forward => new Vector3(vehicle_forward_direction_x, vehicle_forward_direction_y, vehicle_forward_direction_z);
        private Vector3 Up => new Vector3(vehicle_up_direction_x, vehicle_up_direction_y, vehicle_up_direction_z);

        /// <summary>
        /// Heading, pitch (nose up positive) and roll (right side down positive), in degrees.
        /// </summary>
        public GeometryUtilities.EulerAngle GetYawPitchRoll()
        {
            var forward = Forward;
            var right = Right;
            return new GeometryUtilities.EulerAngle
            {
                Yaw = GeometryUtilities.RadianToDegree(Math.Atan2(forward.X, forward.Z)),
                Pitch = GeometryUtilities.RadianToDegree(Math.Asin(Math.Max(-1, Math.Min(1, forward.Y)))),
                Roll = GeometryUtilities.RadianToDegree(Math.Asin(Math.Max(-1, Math.Min(1, -right.Y)))),
            };
        }

        /// <summary>
        /// World velocity on the car's axes: X to the right, Y up, Z forward.
        /// </summary>
        public Vector3 GetLocalVelocity()
        {
            return ToLocal(new Vector3(vehicle_velocity_x, vehicle_velocity_y, vehicle_velocity_z));
        }

        /// <summary>
        /// World acceleration on the car's axes: X to the right, Y up, Z forward.
        /// </summary>
        public Vector3 GetLocalAcceleration()
        {
            return ToLocal(new Vector3(vehicle_acceleration_x, vehicle_acceleration_y, vehicle_acceleration_z));
        }

        private Vector3 ToLocal(Vector3 world)
        {
            return new Vector3(Vector3.Dot(world, Right), Vector3.Dot(world, Up), Vector3.Dot(world, Forward));
        }
    }

    /// <summary>
    /// stage_result_status of a session update.
    /// </summary>
    public enum ResultStatus : byte
    {
        NotFinished = 0,
        Finished = 1,
    }
}
