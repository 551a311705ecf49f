/*
 * Opens a shared-memory reader when constructed and turns each raw SProxyData_t sample into the
 * values the GameManagerBase getters report. GetNewRawData hands the reader's latest block to the
 * base class, and the GD_ methods then read it through NewData: they scale speeds by 3.6 and
 * accelerations by standard gravity, multiply pedal inputs by 100, cut names at their null
 * terminator and flip some axis signs. Channels marked NotAvailable return fixed placeholders
 * instead of sample data. The only state kept across samples is the best lap in bestLaptime, which
 * the session-restart handler clears, and Exit stops the reader.
 */
using GameReaderCommon;
using System;
using System.Linq;
using System.Numerics;
using TaltaZa.Extensions;
namespace PibosoReader.Models.MXBikes
{
    /// <summary>
    /// MXBikes data class
    /// </summary>
    [GamePakInstallManagerAttribute(@"_Addons\GamePlugins\MXBikes\install.pak")]
    public class MXBikesManager : GameReaderCommon.GameManagerBase<SProxyData_t, SharedMemoryReader<SProxyData_t>>
    {
        /// <summary>
        /// Stored in milliseconds, the same unit as m_iLapTime, so it can be compared with it
        /// directly; GD_BestLapTime updates it and the SessionRestart handler resets it.
        /// </summary>
        private int bestLaptime;
        [NotAvailable]
        public override bool? GD_PushToPassActive() => null;

        #region Other methods

        /// <summary>
        /// Always reports 0 rather than null, because the base signature is a non-nullable double.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake() => 0;

        /// <summary>
        /// Maps the game's gear code to display text: 0 gives "N", -1 gives "R", and any other
        /// value is printed as is, so 3 gives "3" and -2 gives "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
                return "N";
            else if (gear == -1)
                return "R";
            else
                return gear.ToString();
        }

        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;

        /// <summary>
        /// Read from the event block, which also decides in GD_Gear whether a gear count of 0
        /// forces "1".
        /// </summary>
        protected override int GD_MaxGears() => NewData.Raw.m_sEvent.m_iNumberOfGears;

        [NotAvailable]
        public override int GD_TurnIndicatorLeft() => 0;

        [NotAvailable]
        public override int GD_TurnIndicatorRight() => 0;

        #endregion Other methods

        #region Instance methods

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MXBikesManager()
        {
            // The reader is bound to this fixed shared-memory object name and started at once, so
            // IsGameRunning can reflect its state from the first poll.
            datareader = new SharedMemoryReader<SProxyData_t>("Local\\MXBProxyObject");
            datareader.Start();
            // Subscribing here ties the bestLaptime reset to the base class's restart event for
            // the whole life of the manager.
            SessionRestart += new SessionRestartDelegate(GPBikesManager_SessionRestart);
        }

        private void GPBikesManager_SessionRestart(IGameManager manager)
        {
            // Clearing to 0 puts GD_BestLapTime back into its "nothing recorded" case, so the next
            // positive lap time is taken whatever its size.
            bestLaptime = 0;
        }
        #endregion Instance methods

        #region Implemented abstract methods

        [NotAvailable]
        protected override int? GD_EngineMap() => null;


        public override void Exit()
        {
            // Stops the reader started in the constructor; afterwards IsGameRunning follows
            // whatever datareader.IsRunning reports.
            datareader.Stop();
        }

        public override SProxyData_t GetDataSample()
        {
            // The struct is boxed into an object so FillSharedMemory can receive it by ref and
            // replace the boxed value, and the cast then unboxes the result.
            object result = new SProxyData_t();
            SharedMemoryHelper.FillSharedMemory(ref result);
            return (SProxyData_t)result;
        }


        public override bool IsGameInRace()
        {
            // Any positive state counts as in race, so state 1, which IsGamePaused treats as
            // paused, is both in race and paused, while 0 or a negative state is neither.
            return NewData.Raw.m_iState > 0;
        }

        protected override SProxyData_t GetNewRawData()
        {
            // This is the only place the raw sample enters the base class; every NewData read
            // below sees what this call returned for the current update.
            return datareader.Data();

        }
        protected override double GD_SpeedKmh()
        {
            // The factor 3.6 turns metres per second into km/h, so a speedometer value of 10 gives
            // 36.
            return NewData.Raw.m_sData.m_fSpeedometer * 3.6;
        }
        protected override string GD_Gear()
        {
            // When the event reports no gear count, "1" is shown whatever m_iGear holds; otherwise
            // the gear code goes through GetGear.
            if (NewData.Raw.m_sEvent.m_iNumberOfGears == 0)
                return "1";
            return GetGear(NewData.Raw.m_sData.m_iGear);
        }
        protected override double GD_Rpms()
        {
            return NewData.Raw.m_sData.m_iRPM;
        }
        protected override double GD_MaxRpm()
        {
            return NewData.Raw.m_sEvent.m_iMaxRPM;
        }
        /// <summary>
        /// Menus are never detected, so only IsGameInRace and IsGamePaused depend on the sample.
        /// </summary>
        protected override bool IsGameInMenus() => false;

        protected override bool IsGamePaused()
        {
            return NewData.Raw.m_iState == 1;
        }

        protected override bool IsGameRunning()
        {
            // Running means the shared-memory reader is running, not that the sample is fresh.
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
        }

        [NotAvailable]
        protected override int GD_ABSActive() => 0;

        [NotAvailable]
        protected override int GD_ABSLevel() => 0;

        protected override double GD_AirTemperature()
        {
            return NewData.Raw.m_sSession.m_fAirTemperature;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest() => TimeSpan.Zero;

        /// <summary>
        /// Keeps the lowest m_iLapTime seen since the last session restart, and 0 means none yet.
        /// This is sampled on every read; a value of 0 from the game (no lap yet) is skipped.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            // The condition takes a lap only when it is positive and either nothing is stored yet
            // or it beats the stored value; for example, stored 0 then 65000 gives 65000, and a
            // later 64000 replaces it while 66000 does not.
            if (NewData.Raw.m_sLap.m_iLapTime > 0 && (bestLaptime == 0 || bestLaptime > NewData.Raw.m_sLap.m_iLapTime))
                bestLaptime = NewData.Raw.m_sLap.m_iLapTime;
            return TimeSpanFromMilliseconds(bestLaptime);
        }

        protected override double GD_Brake()
        {
            // The harder of the two brakes wins and is scaled by 100, so front 0.3 and rear 0.7
            // give 70.
            return (Math.Max(NewData.Raw.m_sData.m_fFrontBrake, NewData.Raw.m_sData.m_fRearBrake)) * 100;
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
            // X and Y pass through unchanged while Z is negated, so a position of (1, 2, 3) is
            // reported as (1, 2, -3).
            return new double[] {
                NewData.Raw.m_sData.m_fPosX,
                NewData.Raw.m_sData.m_fPosY,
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

        protected override string GD_CarModel()
        {
            // Characters are taken up to the first '\0', which trims the fixed-size buffer; a
            // buffer with no '\0' is used whole.
            return new string(NewData.Raw.m_sEvent.m_szBikeName.TakeWhile((i) => { return i != '\0'; }).ToArray());
        }

        protected override double GD_Clutch()
        {
            // Scaled by 100 like throttle and brake, so 0.4 gives 40.
            return (NewData.Raw.m_sData.m_fClutch) * 100;
        }

        protected override int GD_CompletedLaps()
        {
            // The game's lap number counts the lap in progress, so lap 3 gives 2 completed laps,
            // and a lap number of 0 gives -1.
            return NewData.Raw.m_sLap.m_iLapNum - 1;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Unlike the lap-time fields, which hold integer milliseconds, m_fCurLapTime is read
            // as seconds.
            return TimeSpanFromSeconds(NewData.Raw.m_fCurLapTime);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // Converts the split index to a 1-based sector, so split 0 gives sector 1.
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
            return NewData.Raw.m_sData.m_fFuel;
        }

        [NotAvailable]
        protected override int GD_IsInPit() => 0;

        [NotAvailable]
        protected override int GD_IsInPitLane() => 0;

        protected override TimeSpan GD_LastLapTime()
        {
            // Reports the raw m_iLapTime in milliseconds with no positive check, so a 0 from the
            // game gives a zero TimeSpan, while GD_BestLapTime skips it.
            return TimeSpanFromMilliseconds(NewData.Raw.m_sLap.m_iLapTime);
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.m_sEvent.m_fMaxFuel;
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
        /// Position is fixed at 1 rather than 0.
        /// </summary>
        [NotAvailable]
        protected override int GD_Position() => 1;

        [NotAvailable]
        protected override double GD_RoadTemperature() => 0;

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time() => null;

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft() => new TimeSpan(0, 0, 0);

        [NotAvailable]
        protected override string GD_SessionTypeName() => "";

        [NotAvailable]
        protected override int GD_TCActive() => 0;

        [NotAvailable]
        protected override int GD_TCLevel() => 0;

        protected override double GD_Throttle()
        {
            return (NewData.Raw.m_sData.m_fThrottle) * 100;
        }

        [NotAvailable]
        protected override int GD_TotalLaps() => 0;

        [NotAvailable]
        protected override string GD_TrackConfig() => null;

        protected override double GD_TrackLength()
        {
            return NewData.Raw.m_sEvent.m_fTrackLength;
        }

        /// <summary>
        /// Returns -1 rather than 0 for the missing track position.
        /// </summary>
        [NotAvailable]
        protected override double GD_TrackPositionPercent() => -1;

        protected override string GD_TrackName()
        {
            // Trimmed at the first '\0' in the same way as GD_CarModel.
            return new string(NewData.Raw.m_sEvent.m_szTrackName.TakeWhile((i) => { return i != '\0'; }).ToArray());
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
            return NewData.Raw.m_sData.m_fWaterTemperature;
        }

        protected override double GD_OrientationPitch()
        {
            // Pitch and roll are negated on the way out; GetLocalVelocity negates pitch again but
            // uses roll as returned. These three methods read data.GameNewData rather than
            // NewData.
            return -(data.GameNewData.Raw.m_sData.m_fPitch);
        }

        protected override double GD_OrientationRoll()
        {
            return -data.GameNewData.Raw.m_sData.m_fRoll;
        }

        protected override double GD_OrientationYaw()
        {
            return data.GameNewData.Raw.m_sData.m_fYaw;
        }

        protected override double? GD_AccelerationSway()
        {
            // The three acceleration channels are multiplied by 9.80665 m/s² per g; X and Z are
            // negated while Y keeps its sign, so an X of 0.5 gives about -4.90.
            return -NewData.Raw.m_sData.m_fAccelerationX * 9.80665;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.m_sData.m_fAccelerationZ * 9.80665;
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.m_sData.m_fAccelerationY * 9.80665;
        }

        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            // Lists the feedback channels this manager provides; the suspension, rumble, ground
            // speed and local velocity entries are the ones GD_FeedbackData fills.
            return new GameReaderCommon.Feedback.FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                RPM = true,
                Speed = true,
                Coordinates = true,
                SuspensionVelocity = true,
                WheelsRumble = true,
                WheelsOnKerbs = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity= true
            };
        }

        /// <summary>
        /// The world-frame velocity comes from the sample passed in, but the angles come from the
        /// orientation getters, which read data.GameNewData.
        /// </summary>
        private Vector3 GetLocalVelocity(GameReaderCommon.StatusData<SProxyData_t> data)
        {
            var worldVelocity = new Vector3(
                data.Raw.m_sData.m_fVelocityX,
                data.Raw.m_sData.m_fVelocityY,
                data.Raw.m_sData.m_fVelocityZ
            );
            var yaw = ((float)GeometryUtilities.DegreeToRadian((float)this.GD_OrientationYaw()));
            // GD_OrientationPitch already negates m_fPitch, so negating again feeds the raw pitch:
            // a raw 10° becomes -10 from the getter, then 10 here, about 0.1745 rad.
            var pitch = ((float)GeometryUtilities.DegreeToRadian(-(float)this.GD_OrientationPitch()));
            var roll = ((float)GeometryUtilities.DegreeToRadian((float)this.GD_OrientationRoll()));
            return WorldToLocalVelocity(worldVelocity, yaw, pitch, roll);
        }

        static Vector3 WorldToLocalVelocity(Vector3 worldVelocity, float yaw, float pitch, float roll)
        {
            // Create rotation matrices for yaw, pitch, and roll
            Matrix4x4 rotationYaw = Matrix4x4.CreateRotationY(yaw);
            // In System.Numerics vectors are rows multiplied on the left, so the product below
            // applies roll first, then pitch, then yaw.
            Matrix4x4 rotationPitch = Matrix4x4.CreateRotationX(pitch);
            Matrix4x4 rotationRoll = Matrix4x4.CreateRotationZ(roll);

            // Combine the rotations to create the entire rotation matrix
            Matrix4x4 rotationMatrix = rotationRoll * rotationPitch * rotationYaw;

            // Transpose the rotation matrix (invert it)
            Matrix4x4 inverseRotation = Matrix4x4.Transpose(rotationMatrix);

            // Transform the world velocity using the inverse rotation matrix
            Vector3 localVelocity = Vector3.Transform(worldVelocity, inverseRotation);

            // The transpose works as the inverse only because the product is a pure rotation with
            // no scale or translation. For example, with yaw 90° and zero pitch and roll, a world
            // velocity of (1, 0, 0) comes back as (0, 0, 1).
            return localVelocity;
        }

        protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {
            // Computed once before the initializer so its Z, X and Y parts can feed the
            // LocalVelocity constructor in that order.
            var localvelocity = GetLocalVelocity(NewData);

            return new GameReaderCommon.Feedback.FeedbackData
            {
                DefaultMaxSpeed = 80,
                FrontLeftSuspensionVelocity = NewData.Raw.m_sData.m_afSuspVelocity[0],
                FrontRightSuspensionVelocity = NewData.Raw.m_sData.m_afSuspVelocity[0],
                RearLeftSuspensionVelocity = NewData.Raw.m_sData.m_afSuspVelocity[1],
                RearRightSuspensionVelocity = NewData.Raw.m_sData.m_afSuspVelocity[1],
                FrontLeftWheelRumble = NewData.Raw.m_sData.m_aiWheelMaterial[0].In(5, 6, 7) ? 1 : 0,
                FrontRightWheelRumble = NewData.Raw.m_sData.m_aiWheelMaterial[0].In(5, 6, 7) ? 1 : 0,
                RearLeftWheelRumble = NewData.Raw.m_sData.m_aiWheelMaterial[1].In(5, 6, 7) ? 1 : 0,
                RearRightWheelRumble = NewData.Raw.m_sData.m_aiWheelMaterial[1].In(5, 6, 7) ? 1 : 0,
                GroundSpeed = GameReaderCommon.Feedback.FeedbackData.ToSpeed(
                    data.GameNewData.Raw.m_sData.m_fVelocityX,
                    data.GameNewData.Raw.m_sData.m_fVelocityY,
                    data.GameNewData.Raw.m_sData.m_fVelocityZ) * 3.6,
                LocalVelocity = new
                    GameReaderCommon.Feedback.LocalVelocity(
                        localvelocity.Z,
                        localvelocity.X,
                        localvelocity.Y
                    )
            };
        }

        #endregion Implemented abstract methods
    }
}
