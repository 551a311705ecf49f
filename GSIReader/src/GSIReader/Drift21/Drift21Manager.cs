/*
 * Reads DRIFT21 telemetry from a named shared memory block through SharedMemoryReaderLegacy,
 * started in the constructor and stopped in Exit. Each GD_ override maps one raw field: pedal and
 * handbrake values scaled by 100, orientation converted from radians with pitch and roll negated,
 * acceleration axes remapped with sign flips, and speed taken as the velocity vector's length
 * times 3.6. GD_FeedbackData compares the newest sample with the previous one to derive suspension
 * velocity. Running follows the reader's IsRunning; menus are reported when the reader runs but
 * the game's Running flag is false.
 */
using GameReaderCommon;
using SimHubDrift21TelemetryPlugin.TelemetryExport;
using System;
using Feedback = GameReaderCommon.Feedback;

namespace GSIReader.Drift21
{

    [GamePakInstallManager(@"_Addons\GamePlugins\DRIFT21\install.pak", null, packageName: "SimHub.Drift21")]
    public class Drift21Manager : SimpleGameManagerBase<Drift21Telemetry, SharedMemoryReaderLegacy<Drift21Telemetry>>
    {
        public Drift21Manager()
        {
            // The block name must match the one the in-game exporter writes to, or no data is
            // read.
            datareader = new SharedMemoryReaderLegacy<Drift21Telemetry>("SimHubDrift21TelemetryExporter");
            datareader.Start();
        }

        public override void Exit()
        {
            datareader.Stop();
        }

        /// <summary>
        /// Fills every nested object so the sample can be walked without null checks.
        /// </summary>
        public override Drift21Telemetry GetDataSample()
        {
            return new Drift21Telemetry()
            {
                RaceConfig = new RaceConfigExport(),
                RaceTelemetry = new RaceTelemetry(),
                DriftInfos = new DriftInfos(),
                VehicleInfos = new VehicleInfos()
            };
        }


        /// <summary>
        /// Uses the Running flag from the latest sample kept by the base class.
        /// </summary>
        public override bool IsGameInRace()
        {
            return NewData.Raw.Running;
        }

        /// <summary>
        /// LocalVelocity is declared false and GD_FeedbackData never sets it; each true entry is
        /// backed by an override or feedback value here.
        /// </summary>
        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new Feedback.FeedbackCapabilities()
            {
                Speed = true,
                Gear = true,
                Brake = true,
                Throttle = true,
                RPM = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                GroundSpeed = true,
                LocalVelocity = false
            };
        }

        /// <summary>
        /// Same 3.6 scaling as GD_SpeedKmh, applied to the result of FeedbackData.ToSpeed on the
        /// three velocity components.
        /// </summary>
        protected override double? GD_GroundSpeedKmH()
        {
            return Feedback.FeedbackData.ToSpeed(data.GameNewData.Raw.RaceTelemetry.Velocity_X, data.GameNewData.Raw.RaceTelemetry.Velocity_Y, data.GameNewData.Raw.RaceTelemetry.Velocity_Z) * 3.6;
        }

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            // The previous sample is required because suspension velocity is a difference between
            // two samples; outside the game only the default feedback object is returned.
            var ingame = data.GameRunning && data.GameOldData != null;
            var fd = new Feedback.FeedbackData()
            {
                DefaultMaxSpeed = 150d,
            };
            if (ingame)
            {
                // The telemetry's Back wheels map to the Rear wheel slots, and each slip ratio is
                // cast to float.
                fd.WheelSlip[(int)Feedback.CarWheel.FrontLeft] = (float)data.GameNewData.Raw.RaceTelemetry.TireSlipRatio_FrontLeft;
                fd.WheelSlip[(int)Feedback.CarWheel.FrontRight] = (float)data.GameNewData.Raw.RaceTelemetry.TireSlipRatio_FrontRight;
                fd.WheelSlip[(int)Feedback.CarWheel.RearLeft] = (float)data.GameNewData.Raw.RaceTelemetry.TireSlipRatio_BackLeft;
                fd.WheelSlip[(int)Feedback.CarWheel.RearRight] = (float)data.GameNewData.Raw.RaceTelemetry.TireSlipRatio_BackRight;

                // Travel change divided by the seconds between packets; for example 0.01 over 0.02
                // s gives 0.5 per second. Equal packet times give 0.
                var dt = (data.GameNewData.PacketTime - data.GameOldData.PacketTime).TotalSeconds;
                fd.SuspensionVelocity[(int)Feedback.CarWheel.FrontLeft] = dt != 0 ? (float)((data.GameNewData.Raw.RaceTelemetry.SuspensionTravel_FrontLeft - data.GameOldData.Raw.RaceTelemetry.SuspensionTravel_FrontLeft) /
                    dt) : 0;
                fd.SuspensionVelocity[(int)Feedback.CarWheel.FrontRight] = dt != 0 ? (float)((data.GameNewData.Raw.RaceTelemetry.SuspensionTravel_FrontRight - data.GameOldData.Raw.RaceTelemetry.SuspensionTravel_FrontRight) /
                    dt) : 0;
                fd.SuspensionVelocity[(int)Feedback.CarWheel.RearLeft] = dt != 0 ? (float)((data.GameNewData.Raw.RaceTelemetry.SuspensionTravel_BackLeft - data.GameOldData.Raw.RaceTelemetry.SuspensionTravel_BackLeft) /
                    dt) : 0;
                fd.SuspensionVelocity[(int)Feedback.CarWheel.RearRight] = dt != 0 ? (float)((data.GameNewData.Raw.RaceTelemetry.SuspensionTravel_BackRight - data.GameOldData.Raw.RaceTelemetry.SuspensionTravel_BackRight) /
                    dt) : 0;
            }
            return fd;
        }

        /// <summary>
        /// Heave keeps the sign of Acceleration_Y, while surge and sway below negate Z and X to
        /// match the expected axes.
        /// </summary>
        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.RaceTelemetry.Acceleration_Y;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.RaceTelemetry.Acceleration_Z;
        }

        protected override double? GD_AccelerationSway()
        {
            return -NewData.Raw.RaceTelemetry.Acceleration_X;
        }

        protected override int GD_EngineStarted()
        {
            return NewData.Raw.VehicleInfos.IsEngineRunning ? 1 : 0;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // VehicleInfos.Time is handled as seconds; 75.5 becomes 1 minute 15.5 seconds.
            return TimeSpanFromSeconds(NewData.Raw.VehicleInfos.Time);
        }

        protected override string GD_Gear()
        {
            // Mapped by GetGear, so 0 shows N and -1 shows R.
            return  GetGear(NewData.Raw.RaceTelemetry.TransmissionGear);
        }

        protected override double GD_SpeedKmh()
        {
            // Length of the velocity vector times 3.6; a velocity of (3, 4, 0) gives 5 × 3.6 = 18
            // km/h.
            return (Math.Sqrt(Math.Pow(NewData.Raw.RaceTelemetry.Velocity_X, 2) + Math.Pow(NewData.Raw.RaceTelemetry.Velocity_Y, 2) + Math.Pow(NewData.Raw.RaceTelemetry.Velocity_Z, 2)) * 3.6);
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.RaceConfig.EngineMaxRpm;
        }

        protected override double GD_Redline()
        {
            return NewData.Raw.RaceConfig.EngineRedRpm;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.RaceTelemetry.EngineRpm;
        }
        protected override double GD_Handbrake()
        {
            // Scaled by 100, so 0.25 becomes 25; throttle, clutch and brake below use the same
            // scale.
            return NewData.Raw.VehicleInfos.Handbrake * 100;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.VehicleInfos.Throttle * 100;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.VehicleInfos.Cluth * 100;
        }

        protected override double GD_Brake()
        {
            return NewData.Raw.VehicleInfos.Brake * 100;
        }

        protected override double GD_OrientationPitch()
        {
            // Pitch and roll are negated after conversion, so 0.1 rad gives about -5.73°; yaw
            // keeps its sign.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.RaceTelemetry.PitchRadians);
        }

        protected override double GD_OrientationRoll()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.RaceTelemetry.RollRadians);
        }

        protected override double GD_OrientationYaw()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.RaceTelemetry.YawRadians);
        }

        protected override Drift21Telemetry GetNewRawData()
        {
            return datareader.Data();
        }

        protected override bool IsGameInMenus()
        {
            // Calls Data() again instead of using NewData, so the check reflects the block's
            // current contents.
            return datareader.IsRunning && !datareader.Data().Running;
        }

        protected override bool IsGamePaused()
        {
            return NewData.Raw.VehicleInfos.Paused;
        }

        protected override bool IsGameRunning()
        {
            // Running depends only on the shared memory reader, not on any field of the telemetry.
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {

        }

        /// <summary>
        /// Example: 0 gives "N", -1 gives "R", 3 gives "3"; any other value, including -2, is
        /// written as its number.
        /// </summary>
        public static string GetGear(int gear)
        {
            switch (gear)
            {
                case 0:
                    return "N";
                case -1:
                    return "R";
                default:
                    return gear.ToString();
            }
        }
    }
}
