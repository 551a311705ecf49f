/*
 * Adapts this game's shared-memory telemetry to GameManagerBase. IsGameRunning calls
 * CheckGameRunning, which checks for the game process, opens the ACEVOSharedMemoryGroupReader and
 * reads the graphics, physics and static pages. It stores them in LastData, which GetNewRawData
 * then passes to the base class, so the running check must run before a sample is parsed. Most GD_
 * overrides read one field of the current sample, scaling fractions to percentages or shifting
 * index bases, and some return fixed defaults. GD_FeedbackData compares the current sample with
 * the previous one for motion values and keeps kerb-rumble timing in a field between calls.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Text;
using static GameReaderCommon.GeometryUtilities;
using ACSharedMemory.ACEVO.Reader;
using ACSharedMemory.ACEVO.MMFModels;

namespace ACSharedMemory
{
    public class ACEVOManager : GameManagerBase<ACEVORawData, ACEVOSharedMemoryGroupReader>
    {
        /// <summary>
        /// Time of the most recent frame whose kerbVibration magnitude exceeded 0.05;
        /// GD_FeedbackData keeps wheel rumble on for 60 ms after it, so it has to persist across
        /// calls.
        /// </summary>
        private System.DateTime lastKerbTrigger = default;
        private System.DateTime lastYellowOver = default;
        /// <summary>
        /// Set by CheckGameRunning whenever the physics packetId is seen to move (or
        /// GameProcessDetected is true); the game only counts as running while this is under two
        /// seconds old.
        /// </summary>
        private DateTime lastPacketIdChange = default;
        /// <summary>
        /// Null until the first successful read, so the first sample alone never counts as a packet
        /// change unless GameProcessDetected is set.
        /// </summary>
        private int? lastPacketId;

        /// <summary>
        /// Fixed at 60; it does not read any value from the sample.
        /// </summary>
        protected override double? GD_PitLimiterSpeed()
        {
            return 60;
        }

        /// <summary>
        /// Resolved once in the constructor and invoked on every GD_CarModel call to map the raw
        /// car id to a display name.
        /// </summary>
        public Func<LookupTable> CarNameLookup { get; }

        public virtual bool SpectatorMode => false;

        public ACEVOManager()
        {
            // The reader is created here and disposed in Exit; CheckGameRunning opens and reads it
            // through base.datareader.
            this.datareader = new ACEVOSharedMemoryGroupReader();
            CarNameLookup = GameReaderCommon.LookupTable.For(this, "CarNames", false);
        }


        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool GD_IsLapValid()
        {
            // The lap counts as valid unless the game's timing_state flags it invalid.
            return !this.data.GameNewData.Raw.Graphics.timing_state.is_invalid;
        }

        public override bool? GD_PushToPassActive()
        {
            // Any positive P2PStatus is reported as push-to-pass active; zero or negative reads as
            // inactive.
            return (this.NewData.Raw.Physics.P2PStatus > 0);
        }

        protected override NewLapTrigger NewLapTrigger => NewLapTrigger.LapTime;

        public ACEVORawData LastData { get; private set; }

        protected override int GD_MaxGears()
        {
            return 0;
        }

        /// <summary>
        /// Declares which feedback channels this manager fills; the flags line up with
        /// GD_FeedbackData, which sets suspension velocity, wheel slip, wheel RPS and wheel rumble
        /// but not wheel speed.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = true,
                WheelsOnKerbs = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                WheelsRPS = true,
                WheelsSpeed = false,
                Yaw = true,
                Pitch = true,
                Roll = true,
                YawPitchRollCalibrationRate = 99,
                TCActive = true,
                ABSActive = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
                HasTrackLength = true,
                HasTrackProgression = true
            };
        }

        /// <summary>
        /// Converts the game's gear index, which is offset by one, to a label by subtracting one
        /// first: raw 0 becomes -1 and gives "R", raw 1 becomes 0 and gives "N", raw 4 becomes 3
        /// and gives "3".
        /// </summary>
        public static string GetGear(int gear)
        {
            gear--;
            if (gear == 0) return "N";
            if (gear == -1) return "R";
            return gear.ToString();
        }

        protected override int GD_EngineIgnitionOn()
        {
            return this.NewData.Raw.Physics.ignitionOn > 0 ? 1 : 0;
        }

        protected override int GD_EngineStarted()
        {
            return this.NewData.Raw.Physics.isEngineRunning > 0 ? 1 : 0;
        }

        /// <summary>
        /// accG is multiplied by standard gravity (9.80665), so a lateral reading of 0.5 becomes
        /// about 4.90.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return NewData.Raw.Physics.accG[0] * 9.80665;
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.Physics.accG[1] * 9.80665;
        }

        /// <summary>
        /// Same scaling as sway and heave, but with the sign flipped, so a reading of 1.0 on this
        /// axis gives about -9.81.
        /// </summary>
        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.Physics.accG[2] * 9.80665 * -1;
        }

        protected override double? GD_GroundSpeedKmH()
        {
            // The three world velocity components are combined by FeedbackData.ToSpeed, and the
            // factor 3.6 is the m/s to km/h conversion, so 25 becomes 90.
            return FeedbackData.ToSpeed(this.NewData.Raw.Physics.velocity[0], this.NewData.Raw.Physics.velocity[1], this.NewData.Raw.Physics.velocity[2]) * 3.6;
        }

        protected override double GD_TrackLength()
        {
            return this.NewData.Raw.StaticInfo.track_length_m;
        }

        protected override double GD_TrackPositionPercent()
        {
            // npos is returned as-is as the fraction of the lap completed.
            return this.NewData.Raw.Graphics.npos;
        }

        /// <summary>
        /// Decodes a fixed-size byte field as UTF-8, trims trailing NUL padding and whitespace,
        /// then cuts at any NUL still inside. For example, bytes for "abc", NUL, "xyz", NUL, NUL
        /// give "abc". An all-NUL field yields an empty string rather than null.
        /// </summary>
        public static string getNameFromBytes(Byte[] name)
        {
            var result = Encoding.UTF8.GetString(name).TrimEnd('\0').Trim();
            int index = result.IndexOf('\0');
            if (index >= 0)
                result = result.Substring(0, index);
            return result;
        }


        protected override FeedbackData GD_FeedbackData()
        {
            // Every derived value needs the previous sample, so when the game is not running or no
            // old sample exists, only a FeedbackData with DefaultMaxSpeed set is returned.
            bool hasPreviousSample = this.data.GameRunning && this.data.GameOldData != null;
            FeedbackData feedbackData = new FeedbackData
            {
                DefaultMaxSpeed = 150
            };
            if (hasPreviousSample)
            {
                // Reorders the game's local velocity into the LocalVelocity argument order:
                // component 2 first, then components 0 and 1 negated.
                feedbackData.LocalVelocity = new LocalVelocity(this.NewData.Raw.Physics.localVelocity[2],
                   -this.NewData.Raw.Physics.localVelocity[0], -this.NewData.Raw.Physics.localVelocity[1]);
                // Heuristic for a speed limiter: speed between 10 and 100 km/h while throttle
                // drops from above 20 on the previous sample to exactly 0 on this one.
                if (this.data.GameNewData.SpeedKmh > 10.0 && this.data.GameNewData.SpeedKmh < 100.0 && this.data.GameOldData.Throttle > 20.0 && this.data.GameNewData.Throttle == 0.0)
                {
                    feedbackData.SpeedLimiterActive = true;
                }

                for (int i = 0; i < 4; i++)
                {
                    // A repeated packetId means the physics page has not advanced, so the previous
                    // velocities are carried over instead of computing a zero difference.
                    if (this.data.GameNewData.Raw.Physics.packetId == this.data.GameOldData.Raw.Physics.packetId && this.data.GameOldData?.FeedbackData != null)
                    {
                        feedbackData.SuspensionVelocity[i] = this.data.GameOldData.FeedbackData.SuspensionVelocity[i];
                        feedbackData.SuspensionVelocityMs[i] = this.data.GameOldData.FeedbackData.SuspensionVelocityMs[i];
                    }
                    else if (this.data.GameNewData.PacketTime != this.data.GameOldData.PacketTime)
                    {
                        // Travel difference over elapsed seconds, times 5 for the scaled channel.
                        // For example, travel going from 0.100 to 0.102 in 0.01 s gives 0.2 here
                        // as 1.0.
                        feedbackData.SuspensionVelocity[i] = (this.data.GameNewData.Raw.Physics.suspensionTravel[i] -
                          this.data.GameOldData.Raw.Physics.suspensionTravel[i]) /
                          (this.data.GameNewData.PacketTime - this.data.GameOldData.PacketTime).TotalSeconds * 5;

                        // Same difference without the scale factor, so the example above stores
                        // 0.2 per second here.
                        feedbackData.SuspensionVelocityMs[i] = (this.data.GameNewData.Raw.Physics.suspensionTravel[i] -
                          this.data.GameOldData.Raw.Physics.suspensionTravel[i]) /
                          (this.data.GameNewData.PacketTime - this.data.GameOldData.PacketTime).TotalSeconds;
                    }

                }

                for (int i = 0; i < 4; i++)
                {
                  feedbackData.WheelSlip[i] = this.data.GameNewData.Raw.Physics.wheelSlip[i];
                }

                for (int i = 0; i < 4; i++)
                {
                    // Angular speed divided by 2π gives revolutions per second, so 62.83 becomes
                    // about 10.
                    feedbackData.WheelRPS[i] = this.data.GameNewData.Raw.Physics.wheelAngularSpeed[i] / (System.Math.PI * 2);
                }
                
                // kerbVibration is one value for the whole car, so every wheel gets the same
                // rumble. Only the first pass can stamp a new trigger, and the rest reuse that
                // time.
                for (int i = 0; i < 4; i++)
                {
                    if (Math.Abs(this.data.GameNewData.Raw.Physics.kerbVibration) > 0.05)
                    {
                        lastKerbTrigger = DateTime.UtcNow;
                    }
                    // Rumble stays at 1 for 60 ms after the last reading above 0.05, so short
                    // spikes still produce a noticeable pulse.
                    bool kerbRumbleActive = (DateTime.UtcNow - lastKerbTrigger).TotalMilliseconds < 60;
                    feedbackData.WheelRumble[i] = kerbRumbleActive ? 1 : 0;
                }
            }
            return feedbackData;
        }

        /// <summary>
        /// Releases the reader created in the constructor; nothing else is torn down here.
        /// </summary>
        public override void Exit()
        {
            this.datareader.Dispose();
        }

        [NotAvailable]
        protected override double GD_ERSStored()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_ERSMax()
        {
            return 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return this.NewData.Raw.Graphics.electronics.engine_map_level;
        }

        /// <summary>
        /// Reads the three pages straight through SharedMemoryHelper instead of the group reader.
        /// Each struct is boxed into an object so it can be passed by ref and filled, then cast
        /// back when the ACEVORawData is built.
        /// </summary>
        public override ACEVORawData GetDataSample()
        {
            object physics = new SPageFilePhysics();
            GameReaderCommon.SharedMemoryHelper.FillSharedMemory(ref physics);
            object graphics = new SPageFileGraphicEvo();
            GameReaderCommon.SharedMemoryHelper.FillSharedMemory(ref graphics);
            object staticInfo = new SPageFileStaticEvo();
            GameReaderCommon.SharedMemoryHelper.FillSharedMemory(ref staticInfo);
            return new ACEVORawData
            {
                Graphics = (SPageFileGraphicEvo)graphics,
                Physics = (SPageFilePhysics)physics,
                StaticInfo = (SPageFileStaticEvo)staticInfo
            };
        }

        public override bool IsGameInRace()
        {
            // Both live and paused states count as being in a race; IsGamePaused separates the
            // paused case.
            return this.NewData.Raw.Graphics.status == ACEVO_STATUS.AC_LIVE ||
                this.NewData.Raw.Graphics.status == ACEVO_STATUS.AC_PAUSE;
        }

        protected override int GD_ABSActive()
        {
            // abs is a float intensity, and any positive value counts as active.
            return this.NewData.Raw.Physics.abs > 0f ? 1 : 0;
        }

        protected override int GD_ABSLevel()
        {
            return this.NewData.Raw.Graphics.electronics.abs_level;
        }

        protected override double GD_AirTemperature()
        {
            return this.NewData.Raw.Physics.airTemp;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            // Best lap values at or above 2147483.3 are replaced with 0 before conversion, so a
            // value of that size shows as a zero lap time.
            return this.TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.best_laptime_ms >= 2147483.3 ? 0 : data.GameNewData.Raw.Graphics.best_laptime_ms);
        }

        protected override double GD_Brake()
        {
            // Brake is scaled by 100, so a raw 0.35 becomes 35.
            return data.GameNewData.Raw.Physics.brake * 100;
        }

        protected override double? GD_BrakeBias()
        {
            // The fraction becomes a percentage: 0.56 gives 56.
            return (double)(this.NewData.Raw.Physics.brakeBias * 100);
        }

        protected override double GD_BrakeTemperatureFrontLeft()
        {
            // Brake temperatures use array slots 0 to 3 for front left, front right, rear left and
            // rear right, the same order the other four-wheel getters use.
            return this.NewData.Raw.Physics.brakeTemp[0];
        }

        protected override double GD_BrakeTemperatureFrontRight()
        {
            return this.NewData.Raw.Physics.brakeTemp[1];
        }

        protected override double GD_BrakeTemperatureRearLeft()
        {
            return this.NewData.Raw.Physics.brakeTemp[2];
        }

        protected override double GD_BrakeTemperatureRearRight()
        {
            return this.NewData.Raw.Physics.brakeTemp[3];
        }

        protected override double[] GD_CarCoordinates()
        {
            return null;
        }

        /// <summary>
        /// carDamage has five slots, mapped in order to CarDamage1 through CarDamage5.
        /// </summary>
        protected override double GD_CarDamage1()
        {
            return data.GameNewData.Raw.Physics.carDamage[0];
        }

        protected override double GD_CarDamage2()
        {
            return data.GameNewData.Raw.Physics.carDamage[1];
        }

        protected override double GD_CarDamage3()
        {
            return data.GameNewData.Raw.Physics.carDamage[2];
        }

        protected override double GD_CarDamage4()
        {
            return data.GameNewData.Raw.Physics.carDamage[3];
        }

        protected override double GD_CarDamage5()
        {
            return data.GameNewData.Raw.Physics.carDamage[4];
        }

        /// <summary>
        /// Looks up the decoded car_model id in the CarNames table; GetValueOrDefault returns the
        /// table's default when the id is not listed, and GD_CarId returns the raw id itself.
        /// </summary>
        protected override string GD_CarModel()
        {
            var carId = getNameFromBytes(this.NewData.Raw.Graphics.car_model);
            if (carId != null)
                return this.CarNameLookup().GetValueOrDefault(carId);
            return null;
        }

        protected override string GD_CarId()
        {
            return getNameFromBytes(this.NewData.Raw.Graphics.car_model);
        }

        protected override double GD_Clutch()
        {
            // Raw clutch is inverted as well as scaled: 1.0 gives 0, 0.0 gives 100, 0.25 gives 75.
            return 100 - this.NewData.Raw.Physics.clutch * 100;
        }

        [NotAvailable]
        protected override int GD_CompletedLaps()
        {
            // current_lap is the lap being driven, so one is subtracted; on lap 1 this returns 0.
            return data.GameNewData.Raw.Graphics.session_state.current_lap - 1;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Same threshold rule as the best lap: values at or above 2147483.3 turn into 0 before
            // conversion.
            return this.TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.current_lap_time_ms >= 2147483.3 ? 0 : data.GameNewData.Raw.Graphics.current_lap_time_ms);
        }

        [NotAvailable]
        protected override int GD_CurrentSectorIndex()
        {
            return 0;
        }

        protected override double GD_OrientationPitch()
        {
            // Pitch is converted from radians to degrees. With a plain linear conversion the two
            // negations cancel, so 0.1 rad gives about 5.73 degrees.
            return -RadianToDegree(-this.NewData.Raw.Physics.pitch);
        }

        protected override double GD_OrientationRoll()
        {
            return -RadianToDegree(-this.NewData.Raw.Physics.roll);
        }

        protected override double GD_OrientationYaw()
        {
            return -RadianToDegree(-this.NewData.Raw.Physics.heading);
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        protected override double? GD_DeltaToSessionBest()
        {
            // The game's delta in milliseconds becomes seconds: 1250 gives 1.25, and a negative
            // delta stays negative.
            return this.NewData.Raw.Graphics.delta_time_ms / 1000d;
        }

        protected override int GD_DRSAvailable()
        {
            // The game's DRS integer is passed through unchanged, with no mapping to 0 or 1.
            return this.NewData.Raw.Physics.drsAvailable;
        }

        protected override int GD_DRSEnabled()
        {
            return this.NewData.Raw.Physics.drsEnabled;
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

        protected override double GD_WaterTemperature()
        {
            return this.NewData.Raw.Physics.waterTemp;
        }
        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return 0;
        }

        protected override int GD_Flag_Black()
        {
            // Each flag getter tests one enum value of the single flag field, so at most one flag
            // getter returns 1 at a time.
            return this.NewData.Raw.Graphics.flag == ACEVO_FLAG_TYPE.AC_BLACK_FLAG ? 1 : 0;
        }

        protected override int GD_Flag_Blue()
        {
            return this.NewData.Raw.Graphics.flag == ACEVO_FLAG_TYPE.AC_BLUE_FLAG ? 1 : 0;
        }

        protected override int GD_Flag_Orange()
        {
            return this.NewData.Raw.Graphics.flag == ACEVO_FLAG_TYPE.AC_ORANGE_CIRCLE_FLAG ? 1 : 0;
        }

        protected override int GD_Flag_Green()
        {
            return this.NewData.Raw.Graphics.flag == ACEVO_FLAG_TYPE.AC_GREEN_FLAG ? 1 : 0;
        }

        protected override int GD_Flag_Checkered()
        {
            return this.NewData.Raw.Graphics.flag == ACEVO_FLAG_TYPE.AC_CHECKERED_FLAG ? 1 : 0;
        }

        protected override int GD_Flag_White()
        {
            return this.NewData.Raw.Graphics.flag == ACEVO_FLAG_TYPE.AC_WHITE_FLAG ? 1 : 0;
        }

        protected override int GD_Flag_Yellow()
        {
            return this.NewData.Raw.Graphics.flag == ACEVO_FLAG_TYPE.AC_YELLOW_FLAG ? 1 : 0;
        }

        protected override double GD_Fuel()
        {
            return data.GameNewData.Raw.Physics.fuel;
        }

        protected override double GD_Throttle()
        {
            // Raw gas is scaled by 100, so 0.8 becomes 80.
            return data.GameNewData.Raw.Physics.gas * 100d;
        }

        protected override string GD_Gear()
        {
            return GetGear(this.NewData.Raw.Physics.gear);
        }

        [NotAvailable]
        protected override int GD_IsInPit()
        {
            return this.NewData.Raw.Graphics.is_in_pit_box ? 1 : 0;
        }

        protected override int GD_IsInPitLane()
        {
            // Only the pit-lane location counts; the pit-box state is read separately by
            // GD_IsInPit.
            return data.GameNewData.Raw.Graphics.car_location == ACEVO_CAR_LOCATION.ACEVO_PITLANE ? 1 : 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            // Last lap uses the same 2147483.3 threshold, and a zero lap time is returned when the
            // value reaches it.
            return this.TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.last_laptime_ms >= 2147483.3 ? 0 : data.GameNewData.Raw.Graphics.last_laptime_ms);
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return null;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }

        protected override double GD_MaxFuel()
        {
            return data.GameNewData.Raw.Graphics.max_fuel;
        }

        protected override double GD_MaxRpm()
        {
            return data.GameNewData.Raw.Physics.currentMaxRpm;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        [NotAvailable]
        public override int? GD_SectorsCount()
        {
            return null;
        }

        protected override int GD_PitLimiterOn()
        {
            return data.GameNewData.Raw.Physics.pitLimiterOn > 0 ? 1 : 0;
        }

        protected override int GD_Position()
        {
            // current_pos is zero-based, so 0 is reported as position 1.
            return (int)data.GameNewData.Raw.Graphics.current_pos + 1;
        }

        protected override double GD_RoadTemperature()
        {
            return this.NewData.Raw.Physics.roadTemp;
        }

        protected override double GD_Rpms()
        {
            return data.GameNewData.Raw.Physics.rpms;
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            // time_left_ms may have been carried over from the previous sample by CheckGameRunning
            // when the game reported zero.
            return TimeSpan.FromMilliseconds(this.NewData.Raw.Graphics.session_state.time_left_ms);
        }

        protected override string GD_SessionTypeName()
        {
            // Returns the session field's ToString, which for an enum is its member name, or the
            // number if the value has no name.
            return data.GameNewData.Raw.StaticInfo.session.ToString();
        }

        protected override double GD_SpeedKmh()
        {
            return data.GameNewData.Raw.Physics.speedKmh;
        }

        protected override int GD_TCActive()
        {
            return this.NewData.Raw.Physics.tc > 0f ? 1 : 0;
        }

        protected override int GD_TCLevel()
        {
            return this.NewData.Raw.Graphics.electronics.tc_level;
        }

        protected override int GD_TotalLaps()
        {
            return this.NewData.Raw.Graphics.session_state.total_lap;
        }

        protected override string GD_TrackConfig()
        {
            return getNameFromBytes(this.NewData.Raw.StaticInfo.track_configuration);
        }

        protected override string GD_TrackName()
        {
            return getNameFromBytes(this.NewData.Raw.StaticInfo.track);
        }

        protected override double GD_Turbo()
        {
            return data.GameNewData.Raw.Physics.turboBoost;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            // Overall tyre temperature is the core temperature, not an average of the inner,
            // middle and outer readings.
            return data.GameNewData.Raw.Physics.tyreCoreTemperature[0];
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return data.GameNewData.Raw.Physics.tyreCoreTemperature[1];
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return data.GameNewData.Raw.Physics.tyreCoreTemperature[2];
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return data.GameNewData.Raw.Physics.tyreCoreTemperature[3];
        }

        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return this.NewData.Raw.Physics.tyreTempO[0];
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return this.NewData.Raw.Physics.tyreTempM[0];
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return this.NewData.Raw.Physics.tyreTempI[0];
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return this.NewData.Raw.Physics.tyreTempI[1];
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return this.NewData.Raw.Physics.tyreTempM[1];
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return this.NewData.Raw.Physics.tyreTempO[1];
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return this.NewData.Raw.Physics.tyreTempO[2];
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return this.NewData.Raw.Physics.tyreTempM[2];
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return this.NewData.Raw.Physics.tyreTempI[2];
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return this.NewData.Raw.Physics.tyreTempI[3];
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return this.NewData.Raw.Physics.tyreTempM[3];
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return this.NewData.Raw.Physics.tyreTempO[3];
        }

        protected override double GD_TyreDirtFrontLeft()
        {
            // Dirt level is scaled by 100, so 0.12 becomes 12.
            return data.GameNewData.Raw.Physics.tyreDirtyLevel[0] * 100;
        }

        protected override double GD_TyreDirtFrontRight()
        {
            return data.GameNewData.Raw.Physics.tyreDirtyLevel[1] * 100;
        }

        protected override double GD_TyreDirtRearLeft()
        {
            return data.GameNewData.Raw.Physics.tyreDirtyLevel[2] * 100;
        }

        protected override double GD_TyreDirtRearRight()
        {
            return data.GameNewData.Raw.Physics.tyreDirtyLevel[3] * 100;
        }

        protected override double GD_TyrePressureFrontLeft()
        {
            return data.GameNewData.Raw.Physics.wheelsPressure[0];
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return data.GameNewData.Raw.Physics.wheelsPressure[1];
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return data.GameNewData.Raw.Physics.wheelsPressure[2];
        }

        protected override double GD_TyrePressureRearRight()
        {
            return data.GameNewData.Raw.Physics.wheelsPressure[3];
        }

        protected override double GD_TyreWearFrontLeft()
        {
            return data.GameNewData.Raw.Physics.tyreWear[0];
        }

        protected override double GD_TyreWearFrontRight()
        {
            return data.GameNewData.Raw.Physics.tyreWear[1];
        }

        protected override double GD_TyreWearRearLeft()
        {
            return data.GameNewData.Raw.Physics.tyreWear[2];
        }

        protected override double GD_TyreWearRearRight()
        {
            return data.GameNewData.Raw.Physics.tyreWear[3];
        }

        protected override ACEVORawData GetNewRawData()
        {
            // Returns whatever CheckGameRunning stored last; it stays null until one read succeeds
            // and does not change when the running check returns early.
            return LastData;
        }

        public override bool IsSpectating()
        {
            // SpectatorMode is false here; it is virtual, so spectator handling depends on a
            // derived class overriding it.
            return SpectatorMode;
        }

        protected override bool IsGamePaused()
        {
            return this.NewData.Raw.Graphics.status == ACEVO_STATUS.AC_PAUSE;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorLeft()
        {
            return this.NewData.Raw.Graphics.instrumentation.direction_light_left ? 1 : 0;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorRight()
        {
            return this.NewData.Raw.Graphics.instrumentation.direction_light_right ? 1 : 0;
        }

        protected override bool IsGameRunning()
        {
            return CheckGameRunning();

        }

        protected override void PreParseData()
        {

            // A NaN kerbVibration is set to 0 before parsing, so the feedback code sees a number;
            // the check writes into the current sample in place.
            if (float.IsNaN(this.data.GameNewData.Raw.Physics.kerbVibration))
            {
                this.data.GameNewData.Raw.Physics.kerbVibration = 0;
            }
        }
        /// <summary>
        /// Order matters. The process and reader are checked before reading, the time-left patch is
        /// applied before LastData is built, and the packet-change stamp is updated before the
        /// two-second freshness test. An early false return leaves LastData and the packet fields
        /// as they were.
        /// </summary>
        private bool CheckGameRunning()
        {
            bool isRunning = base.GetGameProcess() != null;
            // With && the reader is only opened once the process is found, so no open is attempted
            // while the game is closed.
            isRunning = isRunning && base.datareader.TryOpenDebounced();
            if (!isRunning)
            {
                return false;
            }
            var newRawData = base.datareader.ReadAll();

            // Graphics.session_state.time_left_ms Count Down type sessions have lost time left when car goes back
            // to pit during an attempt. It's always zero on car setup. We'll try to avoid it with workaround
            if (OldData != null && newRawData.Graphics.session_state.time_left_ms == 0 && OldData.Raw.Graphics.session_state.time_left_ms != 0)
            {
                // Keeps the previous remaining time when the new value drops to zero. For example,
                // 300000 followed by 0 stays 300000, while a reading that is zero from the start
                // is left as zero.
                newRawData.Graphics.session_state.time_left_ms = OldData.Raw.Graphics.session_state.time_left_ms;
            }

            LastData = new ACEVORawData()
            {
                StaticInfo = newRawData.StaticInfo,
                Graphics = newRawData.Graphics,
                Physics = newRawData.Physics
            };

            //Plugin faced with situation when the game is running but Physics and Graphics memmaps is not available.
            //For example (AssetoCorsa v1.16.2) if user finished practice session (MMF is still available) and navigates to any Event from Quick Drive tab in menu.
            //In this case old MMF will be available for few sec than it will close, but game is still running.
            //Check PacketId changes for check.

            if ((this.lastPacketId != LastData.Physics.packetId && this.lastPacketId.HasValue) || this.GameProcessDetected)
                this.lastPacketIdChange = DateTime.UtcNow;

            // Saved after the comparison above so the next call can detect whether the packet id
            // moved.
            this.lastPacketId = LastData.Physics.packetId;

            // The game stops counting as running once no packet change has been seen for two
            // seconds, even if the process and mapping remain open.
            isRunning = isRunning && this.lastPacketIdChange > DateTime.UtcNow.AddSeconds(-2);
            // A fresh packet is not enough on its own: the AC_OFF status also reports not running.
            return isRunning && LastData.Graphics.status != ACEVO_STATUS.AC_OFF;
        }

        protected override double GD_Handbrake()
        {
            // handbrake_percent is still multiplied by 100, so a raw 0.5 becomes 50.
            return NewData.Raw.Graphics.handbrake_percent * 100;
        }
        protected override bool HasSessionReset()
        {
            // Always false, so this manager never reports a session reset to the base class.
            return false;
        }
    }
}
