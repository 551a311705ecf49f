/*
 * Reads MX Bikes telemetry from a shared-memory block and exposes it through the getters of the
 * common game-manager base class. The constructor opens and starts a reader on a named mapping,
 * GetNewRawData pulls the latest sample from it, and the GD_ getters read fields of NewData.Raw
 * from that sample. Values are rescaled to the units the base class expects: speed to km/h, pedals
 * to percent, accelerations to m/s². Getters for data the game does not expose are marked
 * [NotAvailable] and return fixed placeholders. The only state kept across samples is the best
 * lap, which is reset on every session restart.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using TaltaZa.Extensions;
using System;
using System.Linq;

namespace PibosoReader.Models.MXBikes
{
    /// <summary>
    /// Game manager for MX Bikes, backed by a SharedMemoryReader over SProxyData_t; the attribute
    /// names the install package the plugin system associates with it.
    /// </summary>
    [GamePakInstallManager(@"_Addons\GamePlugins\MXBikes\install.pak")]
    public class MXBikesManager : GameManagerBase<SProxyData_t, SharedMemoryReader<SProxyData_t>>
    {
        /// <summary>
        /// Best lap in milliseconds seen so far in this session; 0 means no valid lap yet. It is
        /// updated only when GD_BestLapTime runs and cleared by the session-restart handler.
        /// </summary>
        private int bestLaptime = 0;

        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        /// <summary>
        /// Maps a raw gear number to display text: 0 gives "N", -1 gives "R", and any other value
        /// is printed as-is, so 3 gives "3" and -2 gives "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
                return "N";
            if (gear == -1)
                return "R";
            else
                return gear.ToString();
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        protected override int GD_MaxGears()
        {
            // Gear count comes from the per-event block rather than the per-sample data block.
            return NewData.Raw.m_sEvent.m_iNumberOfGears;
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

        /// <summary>
        /// Constructing the manager starts the reader immediately, so samples are available before
        /// the first update; Exit is its counterpart and stops the same reader.
        /// </summary>
        public MXBikesManager()
        {
            // The "Local\" prefix places the mapping name in the session-local namespace, so the
            // name must match the one the game-side proxy creates.
            datareader = new SharedMemoryReader<SProxyData_t>("Local\\MXBProxyObject");
            datareader.Start();
            // Hooked so the best-lap state does not carry over from one session into the next.
            SessionRestart += GPBikesManager_SessionRestart;
        }

        /// <summary>
        /// Handler for SessionRestart; it only clears the cached best lap, so GD_BestLapTime starts
        /// again from the next valid lap.
        /// </summary>
        private void GPBikesManager_SessionRestart(IGameManager manager)
        {
            bestLaptime = 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        public override void Exit()
        {
            // Stops the reader started in the constructor; after this IsGameRunning reports false.
            datareader.Stop();
        }

        public override SProxyData_t GetDataSample()
        {
            // The sample is boxed into an object because FillSharedMemory takes its argument by
            // ref as object; the cast then unboxes whatever the helper left in that reference.
            object i = new SProxyData_t();
            SharedMemoryHelper.FillSharedMemory(ref i);
            return (SProxyData_t)i;
        }

        public override bool IsGameInRace()
        {
            // Any positive state counts as in race, so state 1 is both in race and paused (see
            // IsGamePaused).
            return NewData.Raw.m_iState > 0;
        }

        protected override SProxyData_t GetNewRawData()
        {
            // Called by the base class to obtain each new raw sample from the running reader.
            return datareader.Data();
        }

        protected override double GD_SpeedKmh()
        {
            // The speedometer value is multiplied by 3.6, the m/s to km/h factor: 10 becomes 36.
            return NewData.Raw.m_sData.m_fSpeedometer * 3.6;
        }

        protected override string GD_Gear()
        {
            // When the event reports zero gears, "1" is shown whatever the gear field holds;
            // otherwise GetGear formats the current gear.
            if (NewData.Raw.m_sEvent.m_iNumberOfGears == 0)
                return "1";

            return GetGear(NewData.Raw.m_sData.m_iGear);
        }

        protected override double GD_Rpms()
        {
            return (double)NewData.Raw.m_sData.m_iRPM;
        }

        protected override double GD_MaxRpm()
        {
            return (double)NewData.Raw.m_sEvent.m_iMaxRPM;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            // Paused is exactly state 1, a subset of the states IsGameInRace accepts.
            return NewData.Raw.m_iState == 1;
        }

        protected override bool IsGameRunning()
        {
            // Running depends only on whether the reader is active, not on whether the game is
            // writing data.
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
        }

        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        protected override double GD_AirTemperature()
        {
            return NewData.Raw.m_sSession.m_fAirTemperature;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            // Although marked unavailable, this returns zero rather than null.
            return TimeSpan.Zero;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            // Only positive lap times count, and only when no best exists yet or the new time is
            // faster. Example: last laps of 65000, 63500 and 64000 ms set the best to 65000, then
            // 63500, and leave it at 63500. Reading the same last lap repeatedly leaves the best
            // unchanged.
            if (NewData.Raw.m_sLap.m_iLapTime > 0 && (bestLaptime == 0 || bestLaptime > NewData.Raw.m_sLap.m_iLapTime))
            {
                bestLaptime = NewData.Raw.m_sLap.m_iLapTime;
            }

            // Returns zero until a valid lap has been recorded, because bestLaptime starts at 0.
            return TimeSpanFromMilliseconds(bestLaptime);
        }

        protected override double GD_Brake()
        {
            // The stronger of the two brakes is reported, scaled to percent: front 0.3 and rear
            // 0.7 give 70.
            return Math.Max(NewData.Raw.m_sData.m_fFrontBrake, NewData.Raw.m_sData.m_fRearBrake) * 100;
        }

        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight()
        {
            return 0;
        }

        protected override double[] GD_CarCoordinates()
        {
            // X is passed through while Y and Z are negated, so the result is in the axis
            // convention the base class consumes.
            return new double[]
            {
                NewData.Raw.m_sData.m_fPosX,
                -NewData.Raw.m_sData.m_fPosY,
                -NewData.Raw.m_sData.m_fPosZ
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

        protected override string GD_CarModel()
        {
            // The bike name is a zero-terminated char array; characters are taken up to the first
            // 0, or the whole array if none is present.
            return new string(NewData.Raw.m_sEvent.m_szBikeName.TakeWhile(i => i != 0).ToArray());
        }

        protected override double GD_Clutch()
        {
            // Clutch goes from 0..1 to percent, like throttle.
            return NewData.Raw.m_sData.m_fClutch * 100;
        }

        protected override int GD_CompletedLaps()
        {
            // The lap counter counts the current lap, so 1 gives 0 completed laps; a counter of 0
            // gives -1.
            return NewData.Raw.m_sLap.m_iLapNum - 1;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // The current lap time is in seconds here, while the lap-block times are in
            // milliseconds.
            return TimeSpanFromSeconds(NewData.Raw.m_fCurLapTime);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // The split index is shifted by one: 0 gives sector 1.
            return NewData.Raw.m_iSplit + 1;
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
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.m_sData.m_fFuel;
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

        protected override TimeSpan GD_LastLapTime()
        {
            // Passes the raw last-lap value through even when it is 0 or negative, unlike the
            // filtering in GD_BestLapTime.
            return TimeSpanFromMilliseconds(NewData.Raw.m_sLap.m_iLapTime);
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.m_sEvent.m_fMaxFuel;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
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
        protected override int GD_PitLimiterOn()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Position()
        {
            // Always reports first place, since position is not read from the data.
            return 1;
        }

        [NotAvailable]
        protected override double GD_RoadTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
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

        protected override double GD_Throttle()
        {
            return NewData.Raw.m_sData.m_fThrottle * 100;
        }

        [NotAvailable]
        protected override int GD_TotalLaps()
        {
            return 0;
        }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        protected override double GD_TrackLength()
        {
            return NewData.Raw.m_sEvent.m_fTrackLength;
        }

        [NotAvailable]
        protected override double GD_TrackPositionPercent()
        {
            // -1 is returned as the placeholder instead of 0.
            return -1;
        }

        protected override string GD_TrackName()
        {
            // Same zero-terminated char-array conversion as GD_CarModel.
            return new string(NewData.Raw.m_sEvent.m_szTrackName.TakeWhile(i => i != 0).ToArray());
        }

        [NotAvailable]
        protected override double GD_Turbo()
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

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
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

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.m_sData.m_fWaterTemperature;
        }

        protected override double GD_OrientationPitch()
        {
            // The orientation getters read the sample through data.GameNewData instead of NewData
            // and negate each angle.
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
            // Acceleration arrives in g and is multiplied by standard gravity, 9.80665, to give
            // m/s²: 0.5 becomes about 4.903. Sway and surge are negated; heave keeps its sign.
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

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            // Declares which feedback channels this manager fills; the suspension and wheel-rumble
            // flags match the fields set in GD_FeedbackData.
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                RPM = true,
                Speed = true,
                Coordinates = true,
                SuspensionVelocity = true,
                WheelsRumble = true,
                Sway = true,
                YawPitchRoll = true,
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // The data carries one suspension velocity and one wheel material per axle, so index 0
            // feeds both front wheels and index 1 both rear wheels. A wheel rumbles (1) only when
            // its material code is 5, 6 or 7, otherwise 0.
            var feedbackData = new FeedbackData()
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
            };

            return feedbackData;
        }
    }
}
