/*
 * Turns binary UDP telemetry packets into the shared game data and into motion and haptic feedback
 * values. GetNewReader opens the UDP reader and filters packets through the magic check, and
 * GetNewRawData hands the reader's latest packet to the base class, which then calls the GD_
 * overrides that read NewData.Raw. Most overrides are unit conversions: speeds multiplied by 3.6,
 * pedal inputs by 100, and orientation converted from radians to degrees. The GameInstallManager
 * attribute ties this manager to the installer that configures the game to send these packets.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameReaderCommon.UDP;
using System;
using System.Numerics;
using TaltaZa;
using TaltaZa.Extensions;

namespace LFSReader
{
    [GameInstallManager(typeof(BeamNgExtraManagerInstaller))]
    public class BeamNgManagerExtra : SimpleGameManagerBase<BeamNgManagerExtraTelemetry, BinaryUDPReader<BeamNgManagerExtraTelemetry>>, IUDPGame
    {
        /// <summary>
        /// Raw gears are offset by one: 0 gives R, 1 gives N, 2 gives "1" and 3 gives "2"; a
        /// negative value passes through shifted, so -1 gives "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 1)
                return "N";
            if (gear == 0)
                return "R";
            return (gear - 1).ToString();
        }


        protected override string GD_CarModel() => NewData.Raw.GetVehicleName();

        /// <summary>
        /// The id is the model, or the name when the model is empty, then a comma, then the config
        /// passed through TrimStart and TrimEnd with the vehicles/ and .pc strings; every dot,
        /// slash and backslash then becomes an underscore, so a remaining a/b.c yields a_b_c.
        /// </summary>
        protected override string GD_CarId() => (string.IsNullOrEmpty(NewData.Raw.GetVehicleModel()) ? NewData.Raw.GetVehicleName() : NewData.Raw.GetVehicleModel()) + "," + (NewData.Raw.GetVehicleConfig().TrimStart("vehicles/", StringComparison.InvariantCultureIgnoreCase).TrimEnd(".pc", StringComparison.InvariantCultureIgnoreCase).Replace(".", "_").Replace("/", "_").Replace("\\", "_"));

        public override void Exit()
        {
            // The null check lets Exit run when no reader was created.
            datareader?.Dispose();
        }

        public override int GD_TurnIndicatorLeft()
        {
            return NewData.Raw.light_Signal_L > 0 ? 1 : 0;
        }

        public override int GD_TurnIndicatorRight()
        {
            return NewData.Raw.light_Signal_R > 0 ? 1 : 0;
        }

        public override BeamNgManagerExtraTelemetry GetDataSample()
        {
            return new BeamNgManagerExtraTelemetry();
        }

        public IDisposable GetNewReader(int port)
        {
            // Each call builds a fresh reader on the given port with the magic filter attached,
            // and hands it to the caller as an IDisposable.
            var o = new BinaryUDPReader<BeamNgManagerExtraTelemetry>(port);
            o.OnAccept += Res_OnAccept;
            return o;
        }

        private void Res_OnAccept(object sender, ref BeamNgManagerExtraTelemetry data, AcceptEventArgs e)
        {
            // Any packet failing the magic text and check value test is rejected.
            e.Accept = data.IsMagicValid();
        }

        public override bool IsGameInRace()
        {
            // Always reported as in race, and IsGameInMenus is always false, so the reader's
            // running and paused flags are the only state signals.
            return true;
        }

        protected override int GD_ABSActive()
            => NewData.Raw.light_Abs > 0 ? 1 : 0;

        protected override double? GD_AccelerationHeave()
            => NewData.Raw.accZ;

        /// <summary>
        /// Surge and sway are the raw Y and X accelerations negated, while heave passes Z through
        /// unchanged.
        /// </summary>
        protected override double? GD_AccelerationSurge()
            => -NewData.Raw.accY;

        protected override double? GD_AccelerationSway()
            => -NewData.Raw.accX;

        /// <summary>
        /// Pedal inputs are scaled by 100, so a raw 0.25 becomes 25.
        /// </summary>
        protected override double GD_Brake()
            => NewData.Raw.input_brake * 100d;

        protected override double GD_Clutch()
            => NewData.Raw.input_clutch * 100;

        protected override int GD_EngineStarted()
            => NewData.Raw.light_EngineRunning > 0 ? 1 : 0;

        protected override int GD_EngineIgnitionOn()
            => NewData.Raw.ignitionOn > 0 ? 1 : 0;

        protected override double GD_Fuel()
            => NewData.Raw.fuelVolume;

        protected override double GD_MaxFuel()
            => NewData.Raw.fuelCapacity;

        protected override double GD_WaterTemperature()
            => NewData.Raw.waterTemp;

        /// <summary>
        /// Magnitude of the velocity vector times 3.6: a velocity of (3, 4, 0) has length 5 m/s,
        /// giving 18 km/h.
        /// </summary>
        protected override double? GD_GroundSpeedKmH()
            => Math.Sqrt(NewData.Raw.velX * NewData.Raw.velX + NewData.Raw.velY * NewData.Raw.velY + NewData.Raw.velZ * NewData.Raw.velZ) * 3.6;

        protected override FeedbackData GD_FeedbackData()
        {
            // Per-wheel arrays are filled only when the game is running and a previous sample
            // exists; otherwise they stay unset, while gear grinding and local velocity are filled
            // in every case.
            var includeSuspensionVelocity = data.GameRunning
                   && data.GameOldData != null;

            var feedbackData = new FeedbackData
            {
                DefaultMaxSpeed = 150,
            };

            if (includeSuspensionVelocity)
            {
                // SuspensionVelocity carries the raw values divided by 1000 and
                // SuspensionVelocityMs carries them unscaled, so a raw 500 gives 0.5 and 500
                // respectively.
                feedbackData.SuspensionVelocity = new double[] { NewData.Raw.suspension_velocity_fl/1000f, NewData.Raw.suspension_velocity_fr / 1000f, NewData.Raw.suspension_velocity_rl / 1000f, NewData.Raw.suspension_velocity_rr / 1000f };
                feedbackData.SuspensionVelocityMsMotionRatio = 0.2;
                feedbackData.SuspensionVelocityMs = new double[] { NewData.Raw.suspension_velocity_fl, NewData.Raw.suspension_velocity_fr, NewData.Raw.suspension_velocity_rl, NewData.Raw.suspension_velocity_rr };
                feedbackData.WheelRumble = new[] { ToRumble(NewData.Raw.wheel_contactMaterial_fl, NewData.Raw.wheel_isRubberTire_fl), ToRumble(NewData.Raw.wheel_contactMaterial_fr, NewData.Raw.wheel_isRubberTire_fr), ToRumble(NewData.Raw.wheel_contactMaterial_rl, NewData.Raw.wheel_isRubberTire_rl), ToRumble(NewData.Raw.wheel_contactMaterial_rr, NewData.Raw.wheel_isRubberTire_rr) };
                // Wheel speeds take the same 3.6 factor as the ground speed.
                feedbackData.WheelSpeed = new[] { NewData.Raw.wheel_speed_fl*3.6, NewData.Raw.wheel_speed_fr*3.6, NewData.Raw.wheel_speed_rl*3.6, NewData.Raw.wheel_speed_rr*3.6 };
                feedbackData.WheelSlip = new double[] { NewData.Raw.wheel_slip_fl, NewData.Raw.wheel_slip_fr, NewData.Raw.wheel_slip_rl, NewData.Raw.wheel_slip_rr};
                feedbackData.WheelRPS = new double[] { NewData.Raw.wheel_RPS_fl, NewData.Raw.wheel_RPS_fr, NewData.Raw.wheel_RPS_rl, NewData.Raw.wheel_RPS_rr};
            }
            feedbackData.GearGrinding = NewData.Raw.gearboxGrinding;
            feedbackData.LocalVelocity = GetLocalVelocity(NewData.Raw.velX, NewData.Raw.velY, NewData.Raw.velZ, NewData.Raw.forwardVecX, NewData.Raw.forwardVecY, NewData.Raw.forwardVecZ, NewData.Raw.upVecX, NewData.Raw.upVecY, NewData.Raw.upVecZ);
            return feedbackData;
        }

        /// <summary>
        /// Projects world velocity onto the car's own axes: the side axis is forward crossed with
        /// up, each axis is normalized, and three dot products give the forward, sway and heave
        /// speeds. With forward (0,1,0) and up (0,0,1) the side axis is (1,0,0), so velocity
        /// (2,5,0) gives forward 5, sway 2 and heave 0. A zero-length forward or up vector
        /// normalizes to NaN, which spreads into every speed using that axis, and into sway through
        /// the side axis.
        /// </summary>
        private LocalVelocity GetLocalVelocity(float velX, float velY, float velZ, float forwardVecX, float forwardVecY, float forwardVecZ, float upVecX, float upVecY, float upVecZ)
        {
            var geometricUp = new Vector3(upVecX, upVecY, upVecZ);
            geometricUp = Vector3.Normalize(geometricUp);

            var geometricForward = new Vector3(forwardVecX, forwardVecY, forwardVecZ);
            geometricForward = Vector3.Normalize(geometricForward);

            var geometricSide = Vector3.Cross(geometricForward, geometricUp);
            geometricSide = Vector3.Normalize(geometricSide);

            var velocity = new Vector3(velX, velY, velZ);

            double swaySpeed = Vector3.Dot(velocity, geometricSide);
            double heaveSpeed = Vector3.Dot(velocity, geometricUp);

            return new LocalVelocity(
                (double)Vector3.Dot(velocity, geometricForward),
                swaySpeed,
                heaveSpeed
            );
        }

        protected override double GD_BrakeTemperatureFrontLeft()
            => NewData.Raw.brake_surfaceTemperature_fl;

        protected override double GD_BrakeTemperatureFrontRight()
            => NewData.Raw.brake_surfaceTemperature_fr;

        protected override double GD_BrakeTemperatureRearLeft()
            => NewData.Raw.brake_surfaceTemperature_rl;

        protected override double GD_BrakeTemperatureRearRight()
            => NewData.Raw.brake_surfaceTemperature_rr;

        protected override string GD_Gear()
            => GetGear(NewData.Raw.gear);

        /// <summary>
        /// The same fixed set is returned whatever the value of contextual.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities
            {
                ABSActive = true,
                TCActive = true,
                Brake = true,
                Throttle = true,
                Gear = true,
                Speed = true,
                SuspensionVelocity = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                WheelsRumble = true,
                WheelsSpeed = true,
                WheelsSlip = true,
                RPM = true,
                WheelsRPS = true,
                GroundSpeed = true,
                LocalVelocity = true,
                GearGrinding = true,
                Surge = true,
                Heave = true,
                Sway = true
            };
        }

        protected override double GD_Handbrake()
                    => NewData.Raw.input_parkingBrake * 100d;

        protected override int GD_MaxGears()
                    => NewData.Raw.max_gears;

        protected override double GD_MaxRpm()
                    => NewData.Raw.max_rpm;

        protected override double GD_OilTemperature()
                    => NewData.Raw.oilTemp;

        /// <summary>
        /// Angles are converted from radians, so 1.5708 becomes about 90.
        /// </summary>
        protected override double GD_OrientationPitch()
            => GeometryUtilities.RadianToDegree(NewData.Raw.pitchPos);

        protected override double GD_OrientationRoll()
            => GeometryUtilities.RadianToDegree(NewData.Raw.rollPos);

        protected override double GD_OrientationYaw()
            => GeometryUtilities.RadianToDegree(NewData.Raw.yawPos);

        protected override double GD_Rpms()
                    => NewData.Raw.rpm;

        /// <summary>
        /// Uses the packet's own speed field, unlike GD_GroundSpeedKmH, which derives speed from
        /// the velocity vector.
        /// </summary>
        protected override double GD_SpeedKmh()
            => NewData.Raw.speed * 3.6;

        protected override int GD_TCActive()
            => NewData.Raw.light_TC > 0 ? 1 : 0;

        protected override double GD_Throttle()
                            => NewData.Raw.input_throttle * 100d;

        protected override double GD_Turbo()
                    => NewData.Raw.turbo;

        /// <summary>
        /// The base class takes the reader's latest packet here as the new raw sample.
        /// </summary>
        protected override BeamNgManagerExtraTelemetry GetNewRawData()
                    => datareader.LatestData;

        protected override bool IsGameInMenus()
                    => false;

        /// <summary>
        /// Paused and running states come straight from the reader.
        /// </summary>
        protected override bool IsGamePaused()
            => datareader.IsPaused;

        protected override bool IsGameRunning()
            => datareader.IsRunning;

        protected override void PreParseData()
        {
        }

        /// <summary>
        /// Returns 1 only when the contact material equals one of the three listed codes and the
        /// tyre flag is positive; any other material, or a flag of zero or less, gives 0.
        /// </summary>
        private double ToRumble(int wheel_contactMaterial_fl, int wheel_isRubberTire_fl)
        {
            if (wheel_contactMaterial_fl == 13 && wheel_isRubberTire_fl > 0)
                return 1;
            if (wheel_contactMaterial_fl == 19 && wheel_isRubberTire_fl > 0)
                return 1;
            if (wheel_contactMaterial_fl == 29 && wheel_isRubberTire_fl > 0)
                return 1;
            return 0;
        }
    }
}
