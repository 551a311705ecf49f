/*
 * Reads GP Bikes telemetry from a named shared-memory block and serves it through the
 * GameManagerBase overrides. The constructor starts a SharedMemoryReader, GetNewRawData returns
 * its current SProxyData_t snapshot, and the GD_ methods read that snapshot's event, session, lap
 * and data blocks. Along the way they convert m/s to km/h, 0..1 inputs to percent, millisecond or
 * second lap fields to TimeSpan, and NUL-terminated char buffers to strings. Members marked
 * NotAvailable return fixed values without reading the snapshot. The only state kept between reads
 * is the best lap time, cleared when SessionRestart fires, and Exit stops the reader.
 */
namespace PibosoReader.Models.GPBikes
{
    using GameReaderCommon;
    using GameReaderCommon.Feedback;
    using System;
    using System.Linq;
    using TaltaZa.Extensions;

    /// <summary>
    /// GameReader Manager for GameReader
    /// </summary>
    [GamePakInstallManager(@"_Addons\GamePlugins\GPBikes\install.pak")]
    public class GPBikesManager : GameManagerBase<SProxyData_t, SharedMemoryReader<SProxyData_t>>
    {
        /// <summary>
        /// Best lap seen so far in milliseconds, taken from m_sLap.m_iLapTime; 0 means none yet.
        /// GD_BestLapTime updates it and the SessionRestart handler clears it.
        /// </summary>
        private int bestLaptime = 0;
        /// <summary>
        /// Constructor.
        /// </summary>
        public GPBikesManager()
        {
            // The reader is created and started here because GetNewRawData, IsGameRunning and Exit
            // all use it and assume it exists.
            this.datareader = new SharedMemoryReader<SProxyData_t>(@"Local\GPBProxyObject");
            this.datareader.Start();
            // Subscribing here clears the best-lap field whenever SessionRestart fires for this
            // manager.
            SessionRestart += GPBikesManager_SessionRestart;
        }

        private void GPBikesManager_SessionRestart(IGameManager manager)
        {
            // Going back to 0 lets the next positive lap time become the best again.
            bestLaptime = 0;
        }

        [NotAvailable]
        protected override double GD_Handbrake() => 0;

        /// <summary>
        /// Gets a nice string representation of the passed ingame gear.
        /// </summary>
        /// <param name="gear">The ingame gear.</param>
        /// <returns></returns>
        public static string GetGear(int gear)
        {
            // A raw 0 gives "N" and -1 gives "R"; any other value is printed as its number, so 3
            // gives "3" and -2 gives "-2".
            return gear == 0 ? "N" : gear == -1 ? "R" : gear.ToString();
        }
        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;

        /// <summary>
        /// Gear count and max RPM come from the event block, which describes the bike, while live
        /// RPM and gear come from the data block.
        /// </summary>
        protected override int GD_MaxGears() => NewData.Raw.m_sEvent.m_iNumberOfGears;

        [NotAvailable]
        public override int GD_TurnIndicatorLeft() => 0;

        [NotAvailable]
        public override int GD_TurnIndicatorRight() => 0;


        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        /// <summary>
        /// Stops the data reader.
        /// </summary>
        public override void Exit()
        {
            // Stops the reader started in the constructor.
            this.datareader.Stop();
        }

        /// <summary>
        /// Reads test data and returns it (for Gamereader studio)
        /// </summary>
        /// <returns></returns>
        public override SProxyData_t GetDataSample()
        {
            // FillSharedMemory takes a ref object, so the struct is boxed into an object variable,
            // filled, then unboxed back by the cast.
            object data = new SProxyData_t();
            SharedMemoryHelper.FillSharedMemory(ref data);
            return (SProxyData_t)data;
        }

        /// <summary>
        /// Is game in race, this checks if the state is above zero
        /// </summary>
        /// <returns></returns>
        public override bool IsGameInRace()
        {
            // State 1 is the paused state (see IsGamePaused), so a paused game also counts as in
            // race here; only zero or negative states do not.
            return NewData.Raw.m_iState > 0;
        }


        /// <summary>
        /// The derived class must implement the read of the raw data using the class sourceData
        /// </summary>
        protected override SProxyData_t GetNewRawData()
        {
            // Returns the reader's latest snapshot; the GD_ methods below read its fields through
            // NewData.Raw.
            return datareader.Data();
        }

        protected override double GD_SpeedKmh()
        {
            // m_fSpeedometer is in m/s, and multiplying by 3.6 gives km/h, e.g. 50 m/s becomes 180
            // km/h.
            return this.NewData.Raw.m_sData.m_fSpeedometer * 3.6;
        }

        protected override string GD_Gear()
        {
            // When no gears are reported, the text is fixed to "1" instead of passing the raw gear
            // through GetGear.
            if (NewData.Raw.m_sEvent.m_iNumberOfGears == 0)
                return "1";
            return GetGear(NewData.Raw.m_sData.m_iGear);
        }

        protected override double GD_Rpms() => NewData.Raw.m_sData.m_iRPM;

        protected override double GD_MaxRpm() => NewData.Raw.m_sEvent.m_iMaxRPM;

        protected override bool IsGameInMenus() => false;

        /// <summary>
        /// Paused is exactly state 1, whereas IsGameInRace accepts any positive state.
        /// </summary>
        protected override bool IsGamePaused() => NewData.Raw.m_iState == 1;

        protected override bool IsGameRunning() => datareader.IsRunning;

        /// <summary>
        /// Will give a chance to the derived class to get some additional info (the raw data is already present in the class sourceData)
        /// </summary>
        protected override void PreParseData()
        {
        }

        [NotAvailable]
        protected override int GD_ABSActive() => 0;

        [NotAvailable]
        protected override int GD_ABSLevel() => 0;

        /// <summary>
        /// Air and road temperatures both come from the session block.
        /// </summary>
        protected override double GD_AirTemperature()
        {
            return this.NewData.Raw.m_sSession.m_fAirTemperature;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Keeps the lowest positive lap time seen. With 0 stored, a 95000 ms lap is taken; a later
        /// 97000 leaves it, and a 93000 replaces it. Zero or negative lap times are ignored, and
        /// the value lasts until SessionRestart clears it.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            // Zero means nothing stored yet, so the first non-zero lap time read is taken as is.
            if (NewData.Raw.m_sLap.m_iLapTime > 0 && (bestLaptime == 0 || bestLaptime > NewData.Raw.m_sLap.m_iLapTime))
            {
                bestLaptime = NewData.Raw.m_sLap.m_iLapTime;
            }
            // The stored value is in milliseconds, as m_iLapTime is; 0 is converted too while no
            // lap has been recorded.
            return TimeSpanFromMilliseconds(bestLaptime);
        }

        protected override double GD_Brake()
        {
            // Uses whichever lever is pressed harder and scales 0..1 to percent, so front 0.4 with
            // rear 0.7 gives 70.
            return Math.Max(this.NewData.Raw.m_sData.m_fFrontBrake, this.NewData.Raw.m_sData.m_fRearBrake) * 100;
        }

        [NotAvailable]
        protected override double? GD_BrakeBias() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight() => 0;

        protected override double[] GD_CarCoordinates()
        {
            // Returned in X, Y, Z order, with Y and Z sign-flipped from the game's world position.
            return new double[] {
                NewData.Raw.m_sData.m_fPosX,
                -NewData.Raw.m_sData.m_fPosY,
                -NewData.Raw.m_sData.m_fPosZ
            };
        }

        [NotAvailable]
        protected override double GD_CarDamage1() => 0;

        [NotAvailable]
        protected override double GD_CarDamage2() => 0;

        [NotAvailable]
        protected override double GD_CarDamage3() => 0;

        [NotAvailable]
        protected override double GD_CarDamage4() => 0;

        [NotAvailable]
        protected override double GD_CarDamage5() => 0;

        /// <summary>
        /// The name is a fixed 100-char buffer; characters up to the first NUL are kept, or all 100
        /// if there is none.
        /// </summary>
        protected override string GD_CarModel() => new string(NewData.Raw.m_sEvent.m_szBikeName.TakeWhile(i => i != '\0').ToArray());

        /// <summary>
        /// The 0..1 clutch position is scaled to percent, e.g. 0.25 becomes 25.
        /// </summary>
        protected override double GD_Clutch() => NewData.Raw.m_sData.m_fClutch * 100;

        /// <summary>
        /// Lap number minus one, so lap 3 in progress reports 2 completed; a raw 0 gives -1.
        /// </summary>
        protected override int GD_CompletedLaps() => NewData.Raw.m_sLap.m_iLapNum - 1;


        protected override TimeSpan GD_CurrentLapTime()
        {
            // m_fCurLapTime is in seconds, unlike the millisecond lap fields used by the best and
            // last lap times.
            return TimeSpanFromSeconds(NewData.Raw.m_fCurLapTime);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // Shifts the raw split by one, so a raw 0 is reported as sector 1.
            return NewData.Raw.m_iSplit + 1;
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest() => null;

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() => null;

        [NotAvailable]
        protected override int GD_DRSAvailable() => 0;

        [NotAvailable]
        protected override int GD_DRSEnabled() => 0;

        [NotAvailable]
        protected override double GD_EngineTorque() => 0;

        [NotAvailable]
        protected override int GD_Flag_Black() => 0;

        [NotAvailable]
        protected override int GD_Flag_Blue() => 0;

        [NotAvailable]
        protected override int GD_Flag_Checkered() => 0;

        [NotAvailable]
        protected override int GD_Flag_White() => 0;

        [NotAvailable]
        protected override int GD_Flag_Yellow() => 0;
        [NotAvailable]
        protected override int GD_Flag_Green() => 0;

        protected override double GD_Fuel()
        {
            return this.NewData.Raw.m_sData.m_fFuel;
        }

        [NotAvailable]
        protected override int GD_IsInPit() => 0;

        [NotAvailable]
        protected override int GD_IsInPitLane() => 0;

        protected override TimeSpan GD_LastLapTime()
        {
            // Taken straight from the lap block's millisecond lap time; GD_BestLapTime filters the
            // same field for its minimum.
            return TimeSpanFromMilliseconds(NewData.Raw.m_sLap.m_iLapTime);
        }


        protected override double GD_MaxFuel()
        {
            return this.NewData.Raw.m_sEvent.m_fMaxFuel;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo() => 0;

        [NotAvailable]
        protected override double GD_OilPressure() => 0;

        [NotAvailable]
        protected override double GD_OilTemperature() => 0;

        [NotAvailable]
        protected override int GD_PitLimiterOn() => 0;

        /// <summary>
        /// Position is fixed at 1, since no position field is read.
        /// </summary>
        [NotAvailable]
        protected override int GD_Position() => 1;

        protected override double GD_RoadTemperature()
        {
            return this.NewData.Raw.m_sSession.m_fTrackTemperature;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time() => null;

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft() => TimeSpan.Zero;

        [NotAvailable]
        protected override string GD_SessionTypeName() => "";

        [NotAvailable]
        protected override int GD_TCActive() => 0;

        [NotAvailable]
        protected override int GD_TCLevel() => 0;

        /// <summary>
        /// Uses the physics throttle rather than m_fInputThrottle, scaled from 0..1 to percent.
        /// </summary>
        protected override double GD_Throttle() => NewData.Raw.m_sData.m_fThrottle * 100;

        [NotAvailable]
        protected override int GD_TotalLaps() => 0;

        [NotAvailable]
        protected override string GD_TrackConfig() => null;

        protected override double GD_TrackLength()
        {
            return this.NewData.Raw.m_sEvent.m_fTrackLength;
        }

        [NotAvailable]
        protected override double GD_TrackPositionPercent() => -1d;

        protected override string GD_TrackName()
        {
            // Applies the same NUL trimming as GD_CarModel, here to the 100-char track-name
            // buffer.
            return new string(NewData.Raw.m_sEvent.m_szTrackName.TakeWhile(i => i != '\0').ToArray());
        }

        [NotAvailable]
        protected override double GD_Turbo() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearRight() => 0;

        [NotAvailable]
        protected override double GD_TyrePressureFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyrePressureFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyrePressureRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyrePressureRearRight() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRight() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter() => 0;

        [NotAvailable]
        protected override double GD_TyreWearFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreWearFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreWearRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreWearRearRight() => 0;

        protected override double GD_WaterTemperature()
        {
            return this.NewData.Raw.m_sData.m_fWaterTemperature;
        }

        #region Car Dynamics
        /// <summary>
        /// Orientation angles are read through data.GameNewData rather than NewData and are
        /// negated; the values stay in the game's radians.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return -data.GameNewData.Raw.m_sData.m_fPitch;
        }

        protected override double GD_OrientationRoll()
        {
            return -data.GameNewData.Raw.m_sData.m_fRoll;
        }

        protected override double GD_OrientationYaw()
        {
            return -data.GameNewData.Raw.m_sData.m_fYaw;
        }

        protected override double? GD_AccelerationSway()
        {
            // Sway and surge are negated and heave is not; each axis is multiplied by 9.80665
            // (standard gravity), so 0.5 on X gives about -4.90.
            return -(this.NewData.Raw.m_sData.m_fAccelerationX * 9.80665);
        }

        protected override double? GD_AccelerationSurge()
        {
            return -(this.NewData.Raw.m_sData.m_fAccelerationZ * 9.80665);
        }

        protected override double? GD_AccelerationHeave()
        {
            return this.NewData.Raw.m_sData.m_fAccelerationY * 9.80665;
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            // Flags the channels that GD_FeedbackData and the dynamics overrides supply; other
            // FeedbackCapabilities members keep their initial values.
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                YawPitchRoll = true,
                RPM = true,
                Speed = true,
                Coordinates = true,
                SuspensionVelocity = true,
                WheelsRumble = true,
                Sway = true
            };
        }


        protected override FeedbackData GD_FeedbackData()
        {
            // Each two-element array is spread over four corners, with index 0 feeding both front
            // corners and index 1 both rear corners, so left and right always match. Rumble is 1
            // when the wheel material is 5, 6 or 7 (tarmac verges, patchy grass and cobbled in the
            // SPluginsBikeData_t material list) and 0 otherwise.
            return new FeedbackData
            {
                DefaultMaxSpeed = 80,
                FrontLeftSuspensionVelocity = this.NewData.Raw.m_sData.m_afSuspVelocity[0],
                FrontRightSuspensionVelocity = this.NewData.Raw.m_sData.m_afSuspVelocity[0],
                RearLeftSuspensionVelocity = this.NewData.Raw.m_sData.m_afSuspVelocity[1],
                RearRightSuspensionVelocity = this.NewData.Raw.m_sData.m_afSuspVelocity[1],
                FrontLeftWheelRumble = this.NewData.Raw.m_sData.m_aiWheelMaterial[0].In(5, 6, 7) ? 1 : 0,
                FrontRightWheelRumble = this.NewData.Raw.m_sData.m_aiWheelMaterial[0].In(5, 6, 7) ? 1 : 0,
                RearLeftWheelRumble = this.NewData.Raw.m_sData.m_aiWheelMaterial[1].In(5, 6, 7) ? 1 : 0,
                RearRightWheelRumble = this.NewData.Raw.m_sData.m_aiWheelMaterial[1].In(5, 6, 7) ? 1 : 0
            };
        }
        #endregion
    }
}
