/*
 * Turns UDP telemetry from one racing game into the common game-data values of a shared manager
 * base class. GetNewReader builds a reader for a port, and GetNewRawData hands that reader's
 * LatestData to the base as the raw sample. The GD_ overrides then read NewData.Raw (player
 * telemetry, player race state and race info) and convert units along the way. PreParseData turns
 * the chassis quaternion into the angle field, which the orientation getters read. IsGamePaused
 * keeps the previous player telemetry between calls, and GD_Opponents joins three per-participant
 * dictionaries by key.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GSIReader.ProjectMotorRacing.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaZa.Extensions;

namespace GSIReader.ProjectMotorRacing
{
    [GameInstallManager(typeof(ProjectMotorRacingInstaller))]
    public class ProjectMotorRacingManager : SimpleGameManagerBase<ProjectMotorRacingTelemetry, ProjectMotorRacingReader>, IUDPGame, IUDPForward
    {
        /// <summary>
        /// The null-conditional call lets Exit run without error even if no reader was ever
        /// assigned to datareader.
        /// </summary>
        public override void Exit()
        {
            this.datareader?.Dispose();
        }

        /// <summary>
        /// Returns a dummy telemetry object instead of live data, so sample values exist without a
        /// UDP stream.
        /// </summary>
        public override ProjectMotorRacingTelemetry GetDataSample()
        {
            return ProjectMotorRacingTelemetry.CreateDummy();
        }

        /// <summary>
        /// Each call makes a new reader bound to the given port, and the caller owns the returned
        /// IDisposable and must dispose it.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new ProjectMotorRacingReader(port);
        }

        /// <summary>
        /// Both conditions must hold, so either a null vehicle name or the track name "Frontend"
        /// reports not in race.
        /// </summary>
        public override bool IsGameInRace()
        {
            return NewData.Raw.PlayerRaceState.m_vehicleName != null && //otherwise menus show up
                NewData.Raw.RaceInfo.m_track != "Frontend"; //otherwise when quitting race gives in race state
        }

        /// <summary>
        /// m_duration is taken as a lap count only when m_isLaps equals 1, and the cast to int
        /// drops any fraction; with any other m_isLaps value the total is 0 whatever m_duration
        /// holds.
        /// </summary>
        protected override int GD_TotalLaps()
        {
            if (NewData.Raw.RaceInfo.m_isLaps != 1)
                return 0;

            return (int)NewData.Raw.RaceInfo.m_duration;
        }

        /// <summary>
        /// Holds the Euler angles computed by PreParseData from the chassis quaternion, and it is
        /// read by the three orientation getters. Until PreParseData first runs, all three are 0.
        /// </summary>
        private (double yaw, double pitch, double roll) angle;

        /// <summary>
        /// No copy is made here; the raw sample is whatever the reader holds in LatestData at call
        /// time.
        /// </summary>
        protected override ProjectMotorRacingTelemetry GetNewRawData()
        {
            return this.datareader.LatestData;
        }

        /// <summary>
        /// Menu states are not reported here; IsGameInRace filters them out through the vehicle
        /// name and track checks instead.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// The player telemetry seen on the previous IsGamePaused call, kept so the next call can
        /// compare against it.
        /// </summary>
        private UDPVehicleTelemetry lastPlayerTelem = null;
        /// <summary>
        /// UTC time at which the player telemetry's activity sum last changed; it starts at
        /// DateTime.MinValue.
        /// </summary>
        private DateTime lastPlayerTelemChange = DateTime.MinValue;
        
        /// <summary>
        /// Pause is inferred from a stalled stream: if the activity sum of the player telemetry
        /// stays the same for more than one second, the game counts as paused. The first call only
        /// stores a baseline and returns false. Example: the sum changes at 10.0 s and samples at
        /// 10.5 s and 11.2 s are unchanged, so those calls return false and then true. If the sum
        /// never changes after the first call, lastPlayerTelemChange is still MinValue and the
        /// second call already reports paused.
        /// </summary>
        protected override bool IsGamePaused()
        {
            if (lastPlayerTelem != null)
            {
                var tel = NewData.Raw.PlayerTelemetry;
                // Only a change in the summed activity value refreshes the timestamp; identical
                // sums count as no movement.
                if (lastPlayerTelem.GetActivitySum() != tel.GetActivitySum())
                {
                    lastPlayerTelemChange = DateTime.UtcNow;
                }
                // The current sample becomes the baseline for the next call, whether or not it
                // changed.
                lastPlayerTelem = NewData.Raw.PlayerTelemetry;
                var diff = DateTime.UtcNow - lastPlayerTelemChange;
                return diff.TotalSeconds > 1;
            }

            lastPlayerTelem = NewData.Raw.PlayerTelemetry;
            return false;
        }

        /// <summary>
        /// Running state comes straight from the reader, not from the content of the telemetry.
        /// </summary>
        protected override bool IsGameRunning()
        {
            return this.datareader.IsRunning;
        }

        /// <summary>
        /// Every channel flagged true here has a value supplied either by a GD_ getter below or by
        /// GD_FeedbackData, which fills wheel slip, suspension velocity, kerbs, rumble, wheel speed
        /// and wheel RPS. The slip provider's scale values are passed through as set.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
            {
                ABSActive = true,
                TCActive  = true,

                Brake    = true,
                Throttle = true,
                Gear     = true,

                Yaw  = true,
                Pitch = true,
                Roll = true,

                Coordinates = true,

                GroundSpeed = true,
                Heave  = true,
                Sway   = true,
                Surge  = true,
                RPM    = true,
                Speed  = true,

                LocalVelocity    = true,
                RollChangeVelocity  = true,
                PitchChangeVelocity = true,
                YawChangeVelocity   = true,

                WheelsSlip = true,
                SuspensionVelocity = true,
                WheelsOnKerbs = true,
                WheelsRumble = true,
                WheelsSpeed = true,
                WheelsRPS = true,
                WheelSlipCalibrationProvider = new WheelSlipProvider()
                {
                    SlipScale = 0.5,
                    LockScaleLow = 0.8,
                },
                DetectLockFromWheelsSpeed = true,
            };
        }

        /// <summary>
        /// Heave uses the local-space acceleration y axis unchanged, while sway and surge below
        /// negate the game's z and x axes.
        /// </summary>
        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.PlayerTelemetry.m_chassis.m_accelerationLS.y;
        }

        protected override double? GD_AccelerationSway()
        {
            return -NewData.Raw.PlayerTelemetry.m_chassis.m_accelerationLS.z;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.PlayerTelemetry.m_chassis.m_accelerationLS.x;
        }

        protected override string GD_TrackName()
        {
            return NewData.Raw.RaceInfo.m_track;
        }

        protected override string GD_TrackConfig()
        {
            return NewData.Raw.RaceInfo.m_layout;
        }

        protected override string GD_SessionTypeName()
        {
            return NewData.Raw.RaceInfo.m_session;
        }

        protected override string GD_CarModel()
        {
            return NewData.Raw.PlayerRaceState.m_vehicleName;
        }

        /// <summary>
        /// The vehicle name serves as both model and id, so two cars with the same name share one
        /// id.
        /// </summary>
        protected override string GD_CarId()
        {
            return GD_CarModel();
        }

        /// <summary>
        /// Passes the raw pit value through without conversion.
        /// </summary>
        protected override int GD_IsInPit()
        {
            return NewData.Raw.PlayerRaceState.m_inPits;
        }

        protected override int GD_ABSActive()
        {
            return NewData.Raw.PlayerTelemetry.m_general.m_absActive;
        }

        protected override int GD_TCActive()
        {
            return NewData.Raw.PlayerTelemetry.m_drivetrain.m_tractionControlActive;
        }

        protected override int GD_PitLimiterOn()
        {
            return NewData.Raw.PlayerTelemetry.m_drivetrain.m_speedLimiterActive;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.PlayerTelemetry.m_drivetrain.m_engineRPM;
        }

        /// <summary>
        /// Inputs are multiplied by 100, so a brake value of 0.25 reports 25; clutch, throttle and
        /// handbrake below scale the same way.
        /// </summary>
        protected override double GD_Brake()
        {
            return NewData.Raw.PlayerTelemetry.m_input.m_brake * 100;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.PlayerTelemetry.m_input.m_accelerator * 100;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.PlayerTelemetry.m_input.m_clutch * 100;
        }

        protected override double GD_Handbrake()
        {
            return NewData.Raw.PlayerTelemetry.m_input.m_handbrake * 100;
        }

        /// <summary>
        /// -1 maps to "R" and 0 to "N"; any other value becomes its number as text, so gear 3 gives
        /// "3".
        /// </summary>
        protected override string GD_Gear()
        {
            switch (NewData.Raw.PlayerTelemetry.m_input.m_gear)
            {
                case -1: return "R";
                case 0: return "N";
            }

            return NewData.Raw.PlayerTelemetry.m_input.m_gear.ToString();
        }

        /// <summary>
        /// The sector count is the length of the current-lap sector time array, not a value from
        /// the track data.
        /// </summary>
        public override int? GD_SectorsCount()
        {
            return NewData.Raw.PlayerRaceState.m_currentSectorTimes.Length;
        }

        /// <summary>
        /// Lap times arrive as seconds, so 92.5 becomes 1:32.500.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpan.FromSeconds(NewData.Raw.PlayerRaceState.m_bestLapTime);
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpan.FromSeconds(NewData.Raw.PlayerRaceState.m_currentLapTime);
        }

        /// <summary>
        /// Sector 1 is the first entry of the current-lap sector times.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time()
        {
            return TimeSpan.FromSeconds(NewData.Raw.PlayerRaceState.m_currentSectorTimes.ItemAtIndexOrDefault(0));
        }

        /// <summary>
        /// The gear table index is m_gear minus 1, so third gear reads entry 2. If that lookup or
        /// any link in the chain gives null, the upshift RPM of entry 0 is used, and if that is
        /// also missing the result is 0.
        /// </summary>
        protected override double GD_Redline()
        {
            return NewData.Raw.PlayerTelemetry?.m_drivetrain?.m_gear?.ItemAtIndexOrDefault(NewData.Raw.PlayerTelemetry.m_input.m_gear - 1)?.m_upshiftRPM
            ?? NewData.Raw.PlayerTelemetry?.m_drivetrain?.m_gear?.ItemAtIndexOrDefault(0)?.m_upshiftRPM ?? 0;
        }

        /// <summary>
        /// m_currentSector is 0-based, so only from the third sector onward (value 2 or more) is
        /// the sum of the first two sector times returned; before that the result is TimeSpan.Zero.
        /// Example: times 30.1 and 28.4 with sector 2 give 58.5 s.
        /// </summary>
        protected override TimeSpan? GD_Sector2Time()
        {
            return NewData.Raw.PlayerRaceState.m_currentSector > 1 ? TimeSpan.FromSeconds(NewData.Raw.PlayerRaceState.m_currentSectorTimes.ItemAtIndexOrDefault(0)) + TimeSpan.FromSeconds(NewData.Raw.PlayerRaceState.m_currentSectorTimes.ItemAtIndexOrDefault(1)) : TimeSpan.Zero;
        }

        /// <summary>
        /// The last lap time comes from the extra race state, not from PlayerRaceState.
        /// </summary>
        [NotAvailable]
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpan.FromSeconds(NewData.Raw.PlayerRaceStateExtra.LastLapTime);
        }

        /// <summary>
        /// Completed laps are one less than the current lap, so lap 1 gives 0 and lap 0 gives -1.
        /// </summary>
        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.PlayerRaceState.m_currentLap - 1;
        }

        protected override int GD_Position()
        {
            return NewData.Raw.PlayerRaceState.m_racePos;
        }

        /// <summary>
        /// Example: a raw sector of 0 is reported as 1.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            //race stands shows +1 compared to 0-indexed sectors
            //also monza btw03 is 3 sectors.
            return NewData.Raw.PlayerRaceState.m_currentSector + 1;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.PlayerTelemetry.m_drivetrain.m_fuelRemaining;
        }

        /// <summary>
        /// Forward speed is treated as metres per second and multiplied by 3.6, so 50 gives 180
        /// km/h.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.PlayerTelemetry.m_chassis.m_forwardSpeed * 3.6;
        }

        /// <summary>
        /// Uses overall speed rather than forward speed, so sideways motion counts here but not in
        /// GD_SpeedKmh.
        /// </summary>
        protected override double? GD_GroundSpeedKmH()
        {
            return NewData.Raw.PlayerTelemetry.m_chassis.m_overallSpeed * 3.6;
        }

        protected override double GD_EngineTorque()
        {
            return NewData.Raw.PlayerTelemetry.m_drivetrain.m_engineTorque;
        }

        /// <summary>
        /// In the tyre getters, wheel index 0 is front left, 1 front right, 2 rear left and 3 rear
        /// right; pressures are converted from pascals to psi.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft()
        {
            return PressureConverter.PascalToPsi(NewData.Raw.PlayerTelemetry.m_wheels[0].m_pressure);
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return PressureConverter.PascalToPsi(NewData.Raw.PlayerTelemetry.m_wheels[1].m_pressure);
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return PressureConverter.PascalToPsi(NewData.Raw.PlayerTelemetry.m_wheels[2].m_pressure);
        }

        protected override double GD_TyrePressureRearRight()
        {
            return PressureConverter.PascalToPsi(NewData.Raw.PlayerTelemetry.m_wheels[3].m_pressure);
        }

        /// <summary>
        /// Brake and tyre temperatures are taken as Celsius and passed through CelsiusToCelcius.
        /// </summary>
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[0].m_brake);
        }

        protected override double GD_BrakeTemperatureFrontRight()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[1].m_brake);
        }

        protected override double GD_BrakeTemperatureRearLeft()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[2].m_brake);
        }

        protected override double GD_BrakeTemperatureRearRight()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[3].m_brake);
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[0].m_carcass);
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[1].m_carcass);
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[2].m_carcass);
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[3].m_carcass);
        }

        /// <summary>
        /// For inner and outer temperatures the tread axes are mirrored: left wheels use x for
        /// inner and z for outer, right wheels the reverse, and y is always the middle.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[0].m_tread.x);
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[1].m_tread.z);
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[2].m_tread.x);
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[3].m_tread.z);
        }

        /// <summary>
        /// Outer uses the opposite tread axis from each wheel's inner getter above.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[0].m_tread.z);
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[1].m_tread.x);
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[2].m_tread.z);
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[3].m_tread.x);
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[0].m_tread.y);
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[1].m_tread.y);
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[2].m_tread.y);
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return TemperatureConverter.CelsiusToCelcius(NewData.Raw.PlayerTelemetry.m_wheels[3].m_tread.y);
        }

        protected override bool GD_MapAllowed()
        {
            return true;
        }

        /// <summary>
        /// World-space chassis position, in the game's x, y, z order.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return new double[]
            {
                NewData.Raw.PlayerTelemetry.m_chassis.m_posWS.x,
                NewData.Raw.PlayerTelemetry.m_chassis.m_posWS.y,
                NewData.Raw.PlayerTelemetry.m_chassis.m_posWS.z,
            };
        }

        /// <summary>
        /// Yaw is shifted by -90 from the value PreParseData stored, and pitch and roll are
        /// returned as stored.
        /// </summary>
        protected override double GD_OrientationYaw()
        {
            return angle.yaw - 90;
        }

        protected override double GD_OrientationPitch()
        {
            return angle.pitch;
        }

        protected override double GD_OrientationRoll()
        {
            return angle.roll;
        }

        protected override double? GD_RollChangeVelocity()
        {
            //from radians to degrees
            return GeometryUtilities.RadianToDegree(NewData.Raw.PlayerTelemetry.m_chassis.m_angularVelocityLS.x);
        }

        /// <summary>
        /// Pitch rate uses the negated local z angular velocity and yaw rate the negated y, while
        /// roll above uses x unchanged.
        /// </summary>
        protected override double? GD_PitchChangeVelocity()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerTelemetry.m_chassis.m_angularVelocityLS.z);
        }

        protected override double? GD_YawChangeVelocity()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerTelemetry.m_chassis.m_angularVelocityLS.y);
        }

        /// <summary>
        /// Builds one feedback sample for the player car. The local velocity passes the game's x,
        /// z, y components, which swaps the second and third axes. The loop then fills every
        /// per-wheel array for the four entries of m_wheels.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            FeedbackData feedbackData = new FeedbackData()
            {
                LocalVelocity = new LocalVelocity(NewData.Raw.PlayerTelemetry.m_chassis.m_velocityLS.x, NewData.Raw.PlayerTelemetry.m_chassis.m_velocityLS.z, NewData.Raw.PlayerTelemetry.m_chassis.m_velocityLS.y),
            };

            for (int i = 0; i < 4; i++)
            {
                var wheel = NewData.Raw.PlayerTelemetry.m_wheels[i];

                feedbackData.SuspensionVelocityMs[i] = wheel.m_damperVelocity;
                // Both suspension velocity arrays get the same damper velocity.
                feedbackData.SuspensionVelocity[i] = wheel.m_damperVelocity;

                feedbackData.WheelSlip[i] = wheel.m_slipRatio;

                // The contact material hash is cast to WheelMaterial, and both surface checks
                // below are based on it.
                var mat = (WheelMaterial)wheel.m_contactMaterialHash;

                feedbackData.WheelInGrassOrGravel[i] = mat.IsGrassOrGravel();
                // Grass or gravel also counts as rumble, so rumble is 1 on a kerb or on grass,
                // while WheelsOnKerbs is true only for rumble strips.
                feedbackData.WheelRumble[i] = mat.IsRumbleStrip() || mat.IsGrassOrGravel() ? 1 : 0;
                feedbackData.WheelsOnKerbs[i] = mat.IsRumbleStrip();

                // Angular velocity is divided by 2π to give turns per second, so 62.83 gives 10.
                feedbackData.WheelRPS[i] = wheel.m_angVel / (2 * Math.PI);
                // Linear wheel speed is multiplied by 3.6 in the same way as vehicle speed.
                feedbackData.WheelSpeed[i] = wheel.m_linearSpeed * 3.6;
            }

            return feedbackData;
        }

        /// <summary>
        /// The game quaternion is built in x, y, z, w order and set body-to-world. Its axes are
        /// then permuted to Z, Y, X, the third axis is flipped, and the result is read as YXZ Euler
        /// angles. Yaw and roll are negated before being stored in angle.
        /// </summary>
        protected override void PreParseData()
        {
            //omg D3D references suck

            var prototypeSharp = GameReaderCommon.AttitudeBuilder.FromQuaternion(new System.Numerics.Quaternion(NewData.Raw.PlayerTelemetry.m_chassis.m_quat.x, NewData.Raw.PlayerTelemetry.m_chassis.m_quat.y, NewData.Raw.PlayerTelemetry.m_chassis.m_quat.z, NewData.Raw.PlayerTelemetry.m_chassis.m_quat.w))
                .EnsureBodyToWorld(true)
                .PermuteAxes(AttitudeConverterAxis.Z, AttitudeConverterAxis.Y, AttitudeConverterAxis.X)
                .FlipAxes(1,1,-1)
                .ToEulerYXZAlt();

            angle = (-prototypeSharp.Yaw, prototypeSharp.Pitch, -prototypeSharp.Roll);
        }

        /// <summary>
        /// Marked NotAvailable, and it returns the base implementation's value.
        /// </summary>
        [NotAvailable]
        protected override int GD_IsInPitLane()
        {
            return base.GD_IsInPitLane();
        }

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest()
        {
            return base.GD_DeltaToSessionBest();
        }

        /// <summary>
        /// Engine started and ignition on below both read m_engineRunning.
        /// </summary>
        protected override int GD_EngineStarted()
        {
            return NewData.Raw.PlayerTelemetry.m_drivetrain.m_engineRunning;
        }

        [NotAvailable]
        protected override int GD_EngineIgnitionOn()
        {
            return NewData.Raw.PlayerTelemetry.m_drivetrain.m_engineRunning;
        }

        /// <summary>
        /// The raw flag field is cast to UDPFlagType and checked with HasFlag, so it reports yellow
        /// even when other flags are set at the same time.
        /// </summary>
        protected override int GD_Flag_Yellow()
        {
            return ((ProjectMotorRacing.Models.UDPFlagType)NewData.Raw.PlayerRaceState.m_flags).HasFlag(ProjectMotorRacing.Models.UDPFlagType.YellowFlag) ? 1 : 0;
        }

        protected override int GD_Flag_White()
        {
            return ((ProjectMotorRacing.Models.UDPFlagType)NewData.Raw.PlayerRaceState.m_flags).HasFlag(ProjectMotorRacing.Models.UDPFlagType.WhiteFlag) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return base.GD_Flag_Orange();
        }

        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            // Always 0; no green flag value is read.
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Checkered()
        {
            return ((ProjectMotorRacing.Models.UDPFlagType)NewData.Raw.PlayerRaceState.m_flags).HasFlag(ProjectMotorRacing.Models.UDPFlagType.ChequeredFlag) ? 1 : 0;
        }

        /// <summary>
        /// Unlike the HasFlag checks, this compares the whole field to one fixed value, so any
        /// other bit that is also set makes it 0.
        /// </summary>
        protected override int GD_Flag_Blue()
        {
            return NewData.Raw.PlayerRaceState.m_flags == 8u ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Black()
        {
            return base.GD_Flag_Black();
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return base.GD_AllTimeBest();
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.PlayerTelemetry.m_constant.m_fuelCapacity;
        }

        protected override double GD_TrackPositionPercent()
        {
            return NewData.Raw.PlayerRaceState.m_lapProgress;
        }

        protected override double GD_TrackLength()
        {
            return NewData.Raw.RaceInfo.m_layoutLength;
        }

        /// <summary>
        /// Example: a bias of 0.56 reports 56.
        /// </summary>
        protected override double? GD_BrakeBias()
        {
            return NewData.Raw.PlayerTelemetry.m_setup.m_brakeBias * 100; // 0.000000 = 0% bias = rear brakes only to 1 = 1.000000 = 100% bias = front brakes only
        }

        [NotAvailable]
        protected override string GD_TrackId()
        {
            return base.GD_TrackId();
        }

        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            return base.GD_WaterTemperature();
        }

        /// <summary>
        /// Air temperature is read from the race info's track temperature field.
        /// </summary>
        protected override double GD_AirTemperature()
        {
            return NewData.Raw.RaceInfo.m_trackTemperature;
        }

        protected override double GD_Turbo()
        {
            //BarToBar calls it BarG but that means gauge
            //https://www.onlyboost.com/en/blogs/heavy-boost-pressure-explained
            return PressureConverter.BarToBar(NewData.Raw.PlayerTelemetry.m_drivetrain.m_engineTurboBoostPressure);
        }

        /// <summary>
        /// Uses the same conversion as GD_Turbo, so current and maximum boost share units.
        /// </summary>
        protected override double GD_MaxTurbo()
        {
            return PressureConverter.BarToBar(NewData.Raw.PlayerTelemetry.m_constant.m_engineMaxBoost);
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.PlayerTelemetry.m_constant.m_engineMaxRPM;
        }

        /// <summary>
        /// The cast to int drops any fraction of the setup level; the TC level below does the same.
        /// </summary>
        protected override int GD_ABSLevel()
        {
            return (int)NewData.Raw.PlayerTelemetry.m_setup.m_absLevel;
        }

        protected override int GD_TCLevel()
        {
            return (int)NewData.Raw.PlayerTelemetry.m_setup.m_tcsLevel;
        }

        /// <summary>
        /// The forward gear count comes from the car's constant data block.
        /// </summary>
        [NotAvailable]
        protected override int GD_MaxGears()
        {
            return NewData.Raw.PlayerTelemetry.m_constant.m_numberOfForwardGears;
        }

        /// <summary>
        /// Walks the participant race states and looks up telemetry and extra state by the same
        /// key. A participant missing either lookup is skipped by the check below. Sector times in
        /// seconds are multiplied by 1000 into millisecond splits.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            List<Opponent> participants = new List<Opponent>();

            foreach (var kvp in NewData.Raw.ParticipantsRaceState)
            {
                var state = kvp.Value;
                var telem = NewData.Raw.ParticipantsVehicleTelemetry.GetValueOrDefault(kvp.Key);
                var interupt = NewData.Raw.ParticipantsRaceStateExtra.GetValueOrDefault(kvp.Key);

                // If there is no extra state, the last and best sector lists become zeros, one for
                // each current sector time.
                var lastLapSectorTimes = interupt?.LastLapSectorTimes?.ToList() ?? Enumerable.Repeat(0f, state.m_currentSectorTimes.Length).ToList();
                var bestLapSectorTimes = interupt?.BestLapSectorTimes?.ToList() ?? Enumerable.Repeat(0f, state.m_currentSectorTimes.Length).ToList();

                // Keeps the first m_currentSector times, which are the finished sectors, pads with
                // zeros and trims to the array length. Example: length 3 and sector 1 gives [t0,
                // 0, 0]. Math.Max stops a negative sector from being passed to Take.
                var currentLapSectorTimes = Enumerable
                    .Concat(state.m_currentSectorTimes.Take(Math.Max(0, state.m_currentSector)), Enumerable.Repeat(0f, state.m_currentSectorTimes.Length))
                    .Take(state.m_currentSectorTimes.Length)
                    .ToList();

                // An opponent is added only when all three per-participant records exist.
                if (state != null  && telem != null && interupt != null)
                {
                    participants.Add(new Opponent
                    {
                        Name = state.m_driverName,
                        CarName = state.m_vehicleName,
                        Id = kvp.Key.ToString(),
                        CarClass = state.m_vehicleClass,

                        Position = state.m_racePos,

                        CurrentLap = state.m_currentLap,
                        CurrentLapTime = TimeSpan.FromSeconds(state.m_currentLapTime),
                        BestLapTime = TimeSpan.FromSeconds(state.m_bestLapTime),
                        LastLapTime = TimeSpan.FromSeconds(interupt.LastLapTime),

                        IsPlayer = state.m_isPlayer == 1,
                        Coordinates = new double[]
                        {
                            telem.m_chassis.m_posWS.x,
                            telem.m_chassis.m_posWS.y,
                            telem.m_chassis.m_posWS.z,
                        },

                        CurrentSector = state.m_currentSector + 1,
                        IsCarInPit = state.m_inPits == 1,
                        Speed = telem.m_chassis.m_overallSpeed * 3.6,

                        TrackPositionPercent = state.m_lapProgress,

                        LastLapSectorTimes = SectorTimes.FromMillisecondsSplits(lastLapSectorTimes.Select(i => (double?)i * 1000).ToArray()),
                        BestLapSectorTimes = SectorTimes.FromMillisecondsSplits(bestLapSectorTimes.Select(i => (double?)i * 1000).ToArray()),
                        CurrentLapSectorTimes = SectorTimes.FromMillisecondsSplits(currentLapSectorTimes.Select(i => (double?)i * 1000).ToArray()),
                    });
                }
            }

            return participants;
        }
    }
}
