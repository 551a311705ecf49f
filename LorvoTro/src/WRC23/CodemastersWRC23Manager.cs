/*
 * Maps telemetry packets from a UDP reader onto the per-value accessors of a game-manager base
 * class. Most GD_ methods read fields of NewData.Raw.SessionUpdate, or its derived orientation and
 * local-acceleration values, and scale them: pedal fractions become percent and m/s becomes km/h.
 * Many accessors marked NotAvailable return fixed constants. Car and track identity come from a
 * lazily loaded description table, with fallbacks to a fingerprint string or the stage length,
 * which then key the name lookup tables. A stage is treated as one lap, so a finished result
 * supplies the last lap, the best lap and a single completed lap.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using LorvoTro.WRC23.IDsModel;

namespace LorvoTro.WRC23
{
    [GameInstallManager(typeof(WRC23InstallManager))]
    public class CodemastersWRC23Manager : GameManagerBase<WRC23TelemetryContainer, WRC23TelemetryReader>, IUDPGame
    {
        private float lastTime;
        private DateTime lastTimeChange;

        /// <summary>
        /// Null rather than false reports the push-to-pass state as unknown.
        /// </summary>
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        /// <summary>
        /// The *100 treats the packet value as a 0..1 fraction and reports percent; for example,
        /// 0.35 becomes 35.
        /// </summary>
        protected override double GD_Handbrake()
        {
            return NewData.Raw.SessionUpdate.vehicle_handbrake * 100;
        }

        [NotAvailable]
        protected override int GD_MaxGears()
        {
            return NewData.Raw.SessionUpdate.vehicle_gear_maximum;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorLeft()
        {
            return 0;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorRight()
        {
            return 0;
        }

        protected override double GD_TrackLength()
        {
            return NewData.Raw.SessionUpdate.stage_length;
        }

        /// <summary>
        /// Clamps only the upper end, so a progress of 1.02 reports 1 while a negative value passes
        /// through unchanged.
        /// </summary>
        protected override double GD_TrackPositionPercent()
        {
            return Math.Min(NewData.Raw.SessionUpdate.stage_progress, 1);
        }

        /// <summary>
        /// Menu state is never detected here; paused and running states come from the reader
        /// instead.
        /// </summary>
        protected override bool IsGameInMenus() { return false; }

        /// <summary>
        /// A stage counts as valid only while the shakedown flag is zero, so any nonzero flag marks
        /// the run invalid.
        /// </summary>
        protected override bool GD_IsLapValid()
        {
            return NewData.Raw.SessionUpdate.stage_shakedown == 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        /// <summary>
        /// The redline is taken as the RPM at which the shift lights end.
        /// </summary>
        protected override double GD_Redline()
        {
            return NewData.Raw.SessionUpdate.shiftlights_rpm_end;
        }

        /// <summary>
        /// ToSpeed combines the three world-frame velocity components into one speed, and *3.6
        /// turns m/s into km/h; for example, 25 m/s gives 90 km/h.
        /// </summary>
        protected override double? GD_GroundSpeedKmH()
        {
            return FeedbackData.ToSpeed(NewData.Raw.SessionUpdate.cmWorldSpeedX,
                                            NewData.Raw.SessionUpdate.cmWorldSpeedY,
                                            NewData.Raw.SessionUpdate.cmWorldSpeedZ) * 3.6;
        }

        /// <summary>
        /// Starts from a result where only DefaultMaxSpeed is set, and fills the other channels
        /// only when the game is running and a previous frame exists.
        /// </summary>
        protected override global::GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {
            // Requiring GameOldData means the first frame after start returns the default result
            // with no channels filled.
            var valid = data.GameRunning && data.GameOldData != null;
            var res = new global::GameReaderCommon.Feedback.FeedbackData
            {
                DefaultMaxSpeed = 90,
            };
            if (valid)
            {
                // The array holds a single packet typed as CMPacketBase, so the loop below runs
                // once and reads the suspension fields through the base type.
                var wheelSpeeds = new CMPacketBase[]
                    {
                        NewData.Raw.SessionUpdate,
                    };

                foreach (var wheelSpeed in wheelSpeeds)
                {
                    var speeds = new double[]
                    {
                        wheelSpeed.sSuspensionVelocityFrontLeft,
                        wheelSpeed.sSuspensionVelocityFrontRight,
                        wheelSpeed.sSuspensionVelocityRearLeft,
                        wheelSpeed.sSuspensionVelocityRearRight
                    };

                    // Indices 0..3 are front-left, front-right, rear-left and rear-right, matching
                    // the order of the speeds array.
                    for (int index = 0; index < 4; index++)
                    {
                        res.SuspensionVelocity[index] = speeds[index];
                        // The same raw value goes into both suspension velocity arrays without any
                        // unit conversion.
                        res.SuspensionVelocityMs[index] = speeds[index];
                    }
                }

                // Hub positions are read through data.GameNewData, and the bl/br fields fill the
                // rear-left and rear-right slots 2 and 3.
                res.SuspensionPosition[0] = data.GameNewData.Raw.SessionUpdate.vehicle_hub_position_fl;
                res.SuspensionPosition[1] = data.GameNewData.Raw.SessionUpdate.vehicle_hub_position_fr;
                res.SuspensionPosition[2] = data.GameNewData.Raw.SessionUpdate.vehicle_hub_position_bl;
                res.SuspensionPosition[3] = data.GameNewData.Raw.SessionUpdate.vehicle_hub_position_br;

                var wheelSpeed1 = new float[]
                {
                    wheelSpeeds[0].sWheelSpeedFrontLeft,
                    wheelSpeeds[0].sWheelSpeedFrontRight,
                    wheelSpeeds[0].sWheelSpeedRearLeft,
                    wheelSpeeds[0].sWheelSpeedRearRight,
                };

                for (int index = 0; index < 4; index++)
                {
                    // Wheel speeds are scaled by 3.6 like ground speed; for example, 10 becomes
                    // 36.
                    res.WheelSpeed[index] = wheelSpeed1[index] * 3.6;
                }

                // The packet's Y acceleration is stored as world Z, which remaps the axis.
                res.WorldAccelerationZ = NewData.Raw.SessionUpdate.vehicle_acceleration_y;

                var localVelocity = NewData.Raw.SessionUpdate.GetLocalVelocity();

                // Reorders and flips the axes: a packet local velocity of (1, 2, 3) becomes
                // LocalVelocity(3, -1, 2).
                res.LocalVelocity = new LocalVelocity(localVelocity.Z, -localVelocity.X, localVelocity.Y);
            }
            return res;
        }

        /// <summary>
        /// Declares which feedback channels consumers may rely on, and returns the same set
        /// whatever the contextual argument is.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = false,
                WheelsSpeed = true,
                WheelsRPS = false,
                Yaw = true,
                Pitch = true,
                Roll = true,
                SuspensionPosition = false,
                LandingEffect = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
                ABSActive = true,
                HasTrackLength = true,
                HasTrackProgression = true,
            };
        }
        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return null;
        }

        /// <summary>
        /// Lazy builds the description table on the first car or track lookup, and every later call
        /// reuses that instance.
        /// </summary>
        public Lazy<IDDescription> Descriptions = new Lazy<IDDescription>(() => {
            return IDsModel.IDDescription.GetDescriptions();
        });

        /// <summary>
        /// Pitch and yaw are negated while roll is passed through, which converts the sign
        /// convention of the derived orientation.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return -NewData.Raw.SessionUpdateYawPitchRoll.Pitch;
        }

        protected override double GD_OrientationRoll()
        {
            return NewData.Raw.SessionUpdateYawPitchRoll.Roll;
        }

        protected override double GD_OrientationYaw()
        {
            return -NewData.Raw.SessionUpdateYawPitchRoll.Yaw;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }

        /// <summary>
        /// The lookup delegates are stored here and only invoked later, as fallbacks in GD_CarModel
        /// and GD_TrackName.
        /// </summary>
        public CodemastersWRC23Manager()
        {
            TrackNameLookup = LookupTable.For(this, "TrackNames");
            CarNameLookup = LookupTable.For(this, "CarNames");
        }

        /// <summary>
        /// Sway, heave and surge take local acceleration X, Y and negated Z respectively.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return NewData.Raw.SessionUpdateLocalAcceleration.X;
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.SessionUpdateLocalAcceleration.Y;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.SessionUpdateLocalAcceleration.Z;
        }

        /// <summary>
        /// Each call creates a new reader bound to the given UDP port, and the caller owns its
        /// disposal.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new WRC23TelemetryReader(port);
        }
        /// <summary>
        /// Get-only and not assigned in the constructor, so it stays false.
        /// </summary>
        public bool ForceF1 { get; }

        public Func<LookupTable> TrackNameLookup { get; }

        public Func<LookupTable> CarNameLookup { get; }

        /// <summary>
        /// The null-conditional call handles the case where no reader was ever created.
        /// </summary>
        public override void Exit()
        {
            datareader?.Dispose();
        }

        /// <summary>
        /// Supplies an empty SessionUpdate so accessors reading a sample always find a packet
        /// object rather than null.
        /// </summary>
        public override WRC23TelemetryContainer GetDataSample()
        {
            var container = new WRC23TelemetryContainer();
            container.SessionUpdate = new WRC23SessionUpdate();
            return container;
        }

        public override bool IsGameInRace()
        {
            return true;
        }

        /// <summary>
        /// Any positive ABS cluster value reports 1; zero or negative values report 0.
        /// </summary>
        protected override int GD_ABSActive()
        {
            return NewData.Raw.SessionUpdate.vehicle_cluster_abs > 0 ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_AirTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        /// <summary>
        /// A stage has a single run, so the best time is the finished result time, or zero before
        /// the finish.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            return GD_LastLapTime();
        }

        protected override double GD_Brake()
        {
            return ((double)NewData.Raw.SessionUpdate.vehicle_brake) * 100;
        }

        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return null;
        }

        /// <summary>
        /// The packet's bl and br fields are the rear-left and rear-right corners.
        /// </summary>
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return NewData.Raw.SessionUpdate.vehicle_brake_temperature_fl;
        }

        protected override double GD_BrakeTemperatureFrontRight()
        {
            return NewData.Raw.SessionUpdate.vehicle_brake_temperature_fr;
        }

        protected override double GD_BrakeTemperatureRearLeft()
        {
            return NewData.Raw.SessionUpdate.vehicle_brake_temperature_bl;
        }

        protected override double GD_BrakeTemperatureRearRight()
        {
            return NewData.Raw.SessionUpdate.vehicle_brake_temperature_br;
        }

        protected override double[] GD_CarCoordinates()
        {
            return new double[] { 
                NewData.Raw.SessionUpdate.vehicle_position_x,
                NewData.Raw.SessionUpdate.vehicle_position_y,
                NewData.Raw.SessionUpdate.vehicle_position_z,
            };
        }

        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage2()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage3()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage4()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0;
        }

        /// <summary>
        /// Returns the known vehicle id, or for unknown or builder vehicles a fingerprint of
        /// gearing and engine RPM values; for example, gear 6, idle 900, max 7500, start 6000 and
        /// end 7200 give "6-900.00000-7500.00000-6000.00000-7200.00000".
        /// </summary>
        protected override string GD_CarId()
        {
            var info = Descriptions.Value.GetVehicle(NewData.Raw.SessionUpdate.vehicle_id);

            if (info == null || info.builder)
            {
                var gear = NewData.Raw.SessionUpdate.vehicle_gear_maximum;
                var idle = NewData.Raw.SessionUpdate.vehicle_engine_rpm_idle;
                var max = NewData.Raw.SessionUpdate.vehicle_engine_rpm_max;
                var start = NewData.Raw.SessionUpdate.shiftlights_rpm_start;
                var end = NewData.Raw.SessionUpdate.shiftlights_rpm_end;

                // Without plausible engine data, such as the all-zero packet from GetDataSample,
                // no id is produced and null is returned.
                if (gear > 1 && idle > 0 && max > 1)
                {
                    return gear.ToString("0") + "-" + idle.ToString("0.00000") + "-" + max.ToString("0.00000") + "-" + start.ToString("0.00000") + "-" + end.ToString("0.00000");
                }
                return null;
            }

            return info.id.ToString();
        }

        /// <summary>
        /// A described vehicle, including a builder one, gives its name directly; otherwise the
        /// CarId fingerprint keys the CarNames lookup, and null comes back when no fingerprint can
        /// be built.
        /// </summary>
        [NotAvailable]
        protected override string GD_CarModel()
        {
            var info = Descriptions.Value.GetVehicle(NewData.Raw.SessionUpdate.vehicle_id);

            if (info != null)
            {
                return info.name;
            }

            if (GD_CarId() != null)
            {
                return CarNameLookup().GetValueOrDefault(GD_CarId());
            }
            return null;
        }

        /// <summary>
        /// With both descriptions found, the location is lowercased and then title-cased, the route
        /// name is appended, and " - Shakedown" is added when the flag is positive; concatenating
        /// null adds nothing otherwise.
        /// </summary>
        protected override string GD_TrackName()
        {
            var location = Descriptions.Value.GetLocation(NewData.Raw.SessionUpdate.location_id);
            var route = Descriptions.Value.GetRoute(NewData.Raw.SessionUpdate.route_id);

            if (location != null && route != null)
            {
                return System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(location.name.ToLowerInvariant()) + " - " + route.name.ToString() + (NewData.Raw.SessionUpdate.stage_shakedown > 0 ? " - Shakedown" : null);
            }

            // Without descriptions, the name comes from the TrackNames lookup keyed by GD_TrackId,
            // which in that case is the stage length alone.
            return TrackNameLookup().GetValueOrDefault(GD_TrackId());
        }

        /// <summary>
        /// Builds location_route_length with the length rounded to four decimals; for example,
        /// location 3, route 12 and length 10432.56789 give "3_12_10432.5679".
        /// </summary>
        protected override string GD_TrackId()
        {
            var location = Descriptions.Value.GetLocation(NewData.Raw.SessionUpdate.location_id);
            var route = Descriptions.Value.GetRoute(NewData.Raw.SessionUpdate.route_id);

            if (location != null && route != null)
            {
                return location.id.ToString() + "_" + route.id.ToString() + "_" + Math.Round(NewData.Raw.SessionUpdate.stage_length, 4).ToString("0.0000");
            }

            return Math.Round(NewData.Raw.SessionUpdate.stage_length, 4).ToString("0.0000");
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.SessionUpdate.vehicle_clutch * 100;
        }

        /// <summary>
        /// Reports one completed lap only once the result status is Finished and the result time is
        /// positive.
        /// </summary>
        [NotAvailable]
        protected override int GD_CompletedLaps()
        {
            return GD_LastLapTime() > TimeSpan.Zero && NewData.Raw.SessionUpdate.stage_result_status == (int)ResultStatus.Finished ? 1 : 0;
        }

        /// <summary>
        /// Shows the running stage clock until a finished result exists, then drops to zero because
        /// the time has moved to the last lap.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            if (GD_LastLapTime() <= TimeSpan.Zero)
            {
                return TimeSpanFromSeconds(NewData.Raw.SessionUpdate.stage_current_time);
            }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Any status other than Finished yields zero seconds, and the current-time, best-lap and
        /// completed-lap accessors test for that zero.
        /// </summary>
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpan.FromSeconds(NewData.Raw.SessionUpdate.stage_result_status == (int)ResultStatus.Finished ? NewData.Raw.SessionUpdate.stage_result_time : 0);
        }

        /// <summary>
        /// The stage is treated as one sector, so the index stays 0.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            return 0;
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }

        [NotAvailable]
        protected override int GD_DRSAvailable()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_DRSEnabled()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OilPressure()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OilTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Black()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Blue()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Checkered()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_White()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Yellow()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Fuel()
        {
            return 0;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.SessionUpdate.vehicle_throttle * 100;
        }

        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.SessionUpdate.vehicle_gear_index);
        }

        /// <summary>
        /// Neutral and reverse indices come from the packet itself; for example, with a neutral
        /// index of 0, gear 0 gives "N" and gear 3 gives "3". Neutral is checked first, so it wins
        /// if both indices are equal.
        /// </summary>
        public string GetGear(int gear)
        {
            if (gear == NewData.Raw.SessionUpdate.vehicle_gear_index_neutral)
            {
                return "N";
            }
            else if (gear == NewData.Raw.SessionUpdate.vehicle_gear_index_reverse)
            {
                return "R";
            }
            return gear.ToString();
        }

        [NotAvailable]
        protected override int GD_IsInPit()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_IsInPitLane()
        {
            return 0;
        }

        /// <summary>
        /// A fixed capacity of 100 pairs with a fuel level that is always 0.
        /// </summary>
        protected override double GD_MaxFuel()
        {
            return 100;
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.SessionUpdate.vehicle_engine_rpm_max;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        /// <summary>
        /// Mirrors GD_IsInPit, which always returns 0.
        /// </summary>
        [NotAvailable]
        protected override int GD_PitLimiterOn()
        {
            return GD_IsInPit();
        }

        [NotAvailable]
        protected override int GD_Position()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_RoadTemperature()
        {
            return 0;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.SessionUpdate.vehicle_engine_rpm_current;
        }

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }

        [NotAvailable]
        protected override string GD_SessionTypeName()
        {
            return "";
        }

        /// <summary>
        /// Uses the transmission speed, unlike GD_GroundSpeedKmH, which derives speed from world
        /// velocity; both are scaled from m/s by 3.6.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.SessionUpdate.vehicle_transmission_speed * 3.6;
        }

        [NotAvailable]
        protected override int GD_TCActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        /// <summary>
        /// One lap matches the single-lap stage model used by the timing accessors.
        /// </summary>
        [NotAvailable]
        protected override int GD_TotalLaps()
        {
            return 1;
        }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearRight()
        {
            return 0;
        }

        /// <summary>
        /// Each inner, middle and outer zone delegates to its corner's tyre temperature, which
        /// returns 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return GD_TyreTemperatureRearRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return GD_TyreTemperatureRearRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return GD_TyreTemperatureRearRight();
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearRight()
        {
            return 0;
        }

        /// <summary>
        /// Hands the base class a shallow copy of the reader's latest container, so it gets a
        /// separate container object; the result is null until any data has arrived.
        /// </summary>
        protected override WRC23TelemetryContainer GetNewRawData()
        {
            return datareader.LatestData?.ShallowCopy();
        }

        /// <summary>
        /// With no data yet, the lifted comparison is false, so the reader's own paused flag
        /// decides.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return datareader.LatestData?.LastSessionState == SessionState.Paused || datareader.IsPaused;
        }

        /// <summary>
        /// Needs a session state past Idle and a running reader; with no data, the comparison
        /// against null is false, so the game reads as not running.
        /// </summary>
        protected override bool IsGameRunning()
        {
            return datareader.LatestData?.LastSessionState > SessionState.Idle && datareader.IsRunning;
        }

        /// <summary>
        /// No preparation step is needed because every accessor reads the raw packet directly.
        /// </summary>
        protected override void PreParseData() { }
    }
}
