/*
 * Adapts gRally's shared-memory telemetry to the GameManagerBase channel interface. The
 * constructor opens a legacy shared-memory reader on the Local\gRally_T mapping and starts it,
 * Exit stops it, and GetNewRawData supplies the reader's latest gRally_Telemetry struct. Each GD_
 * override reads fields of base.NewData.Raw and converts them: pedal values are scaled by 100,
 * angles go through RadianToDegree, and the wheel array is split into per-corner values. Channels
 * the struct lacks are tagged NotAvailable and return fixed values, while running, menu and pause
 * state all come from the float mIsOnTrack.
 */
namespace GRallyReader
{
    using GameReaderCommon;
    using GameReaderCommon.Feedback;
    using System;

    /// <summary>
    /// The generic arguments tie the base class to the gRally_Telemetry struct and to the legacy
    /// shared-memory reader that fills it; the reader instance lives in base.datareader and is
    /// created by the constructor.
    /// </summary>
    public class GRallyManager : GameManagerBase<gRally_Telemetry, GameReaderCommon.SharedMemoryReaderLegacy<gRally_Telemetry>>
    {
        /// <summary>
        /// Copy of the sample most recently read inside IsGameRunning; it is written only there,
        /// and the GD_ methods read base.NewData.Raw instead.
        /// </summary>
        private gRally_Telemetry lastdata;

        /// <summary>
        /// Members tagged NotAvailable return fixed values rather than telemetry: null for nullable
        /// results, 0 for numbers, an empty or null string, a zero TimeSpan, and 100 for tyre wear.
        /// </summary>
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        /// <summary>
        /// mHandBrake is multiplied by 100 in float before widening, so 0.5 becomes 50; GD_Brake,
        /// GD_Clutch and GD_Throttle use the same scaling.
        /// </summary>
        protected override double GD_Handbrake()
        {
            return (double)(base.NewData.Raw.mHandBrake * 100f);
        }

        /// <summary>
        /// mMaxGear is a float in the struct; the cast truncates toward zero, so 5.0 gives 5.
        /// </summary>
        protected override int GD_MaxGears()
        {
            return (int)base.NewData.Raw.mMaxGear;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            return 0;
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
        /// The mapping name passed here must match the one the game writes to. IsGameRunning checks
        /// base.datareader.IsRunning before reading, and Exit stops this same reader instance.
        /// </summary>
        public GRallyManager()
        {
            base.datareader = new SharedMemoryReaderLegacy<gRally_Telemetry>(@"Local\gRally_T");
            base.datareader.Start();
        }

        /// <summary>
        /// Divides distance covered by the stage length from GD_TrackLength, giving a fraction:
        /// 2500 done of 10000 yields 0.25. A zero or negative length returns -1 instead of
        /// dividing.
        /// </summary>
        protected override double GD_TrackPositionPercent()
        {
            double trackLength = GD_TrackLength();
            if (trackLength > 0.0)
            {
                return base.NewData.Raw.mDistDone / trackLength;
            }
            return -1.0;
        }

        public override void Exit()
        {
            base.datareader.Stop();
        }

        /// <summary>
        /// Pitch and yaw pass through RadianToDegree with their sign kept; only roll is negated.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return (double)(GeometryUtilities.RadianToDegree(base.NewData.Raw.mPitch));
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        /// <summary>
        /// Negating after conversion flips the roll direction, so a positive mRoll reports a
        /// negative angle.
        /// </summary>
        protected override double GD_OrientationRoll()
        {
            return (double)(-GeometryUtilities.RadianToDegree(base.NewData.Raw.mRoll));
        }

        protected override double GD_OrientationYaw()
        {
            return (double)(GeometryUtilities.RadianToDegree(base.NewData.Raw.mYaw));
        }

        /// <summary>
        /// The three accelerations are passed through without scaling; wrapping them in double?
        /// always yields a value here, never null.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return new double?(base.NewData.Raw.mLatAccel);
        }

        protected override double? GD_AccelerationHeave()
        {
            return new double?(base.NewData.Raw.mVertAccel);
        }

        protected override double? GD_AccelerationSurge()
        {
            return new double?(base.NewData.Raw.mLongAccel);
        }

        /// <summary>
        /// Capabilities marked true line up with channels this class fills: brake, gear, RPM,
        /// speed, orientation and the three accelerations. Wheel, suspension and local velocity
        /// feedback are reported off; the struct's wheel block holds only pressure, temperatures
        /// and wet rate. The contextual argument is ignored, so the same set is returned every
        /// time.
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
                SuspensionVelocity = false,
                WheelsSlip = false,
                WheelsRPS = false,
                WheelsSpeed = false,
                Yaw = true,
                Pitch = true,
                Roll = true,
                Sway = true,
                Surge = true,
                Heave = true,
                LocalVelocity = false
            };
        }

        [NotAvailable]
        protected override double? GD_GroundSpeedKmH()
        {
            return null;
        }

        /// <summary>
        /// Only DefaultMaxSpeed is set, to 90.0; the other FeedbackData members keep their
        /// defaults.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            return new FeedbackData
            {
                DefaultMaxSpeed = 90.0
            };
        }

        /// <summary>
        /// Builds a blank sample whose mWheel has the four entries the tyre methods index; each
        /// entry is a default InfoWheel, so its mTreadTemperature array is still null.
        /// </summary>
        public override gRally_Telemetry GetDataSample()
        {
            return new gRally_Telemetry()
            {
                mWheel = new InfoWheel[4]
            };
        }

        /// <summary>
        /// Always true; no telemetry field is consulted, unlike IsGameInMenus and IsGamePaused.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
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

        /// <summary>
        /// Ambient and track temperatures are returned as stored, with no unit conversion.
        /// </summary>
        protected override double GD_AirTemperature()
        {
            return base.NewData.Raw.mAmbientTemp;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        [NotAvailable]
        protected override TimeSpan GD_BestLapTime()
        {
            return new TimeSpan(0L);
        }

        protected override double GD_Brake()
        {
            return (double)(base.NewData.Raw.mBrake * 100f);
        }

        /// <summary>
        /// mFrontBrakeBias is scaled by 100, so 0.56 becomes 56; mRearBrakeBias is not read.
        /// </summary>
        protected override double? GD_BrakeBias()
        {
            return new double?((double)(base.NewData.Raw.mFrontBrakeBias * 100f));
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight()
        {
            return 0.0;
        }

        /// <summary>
        /// Returns mCogX, mCogY and mCogZ in that order as a new three-element array.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return new double[] { base.NewData.Raw.mCogX, base.NewData.Raw.mCogY, base.NewData.Raw.mCogZ };
        }

        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_CarDamage2()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_CarDamage3()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_CarDamage4()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override string GD_CarModel()
        {
            return null;
        }

        protected override double GD_Clutch()
        {
            return (double)(base.NewData.Raw.mClutch * 100f);
        }

        /// <summary>
        /// A stage counts as one lap: any positive mStageDone reports 1, while zero or negative
        /// reports 0. GD_TotalLaps stays 0.
        /// </summary>
        protected override int GD_CompletedLaps()
        {
            if (base.NewData.Raw.mStageDone > 0f)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// mTimeElapsed is read as seconds, so 83.5 becomes 1 minute 23.5 seconds.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpan.FromSeconds(base.NewData.Raw.mTimeElapsed);
        }

        /// <summary>
        /// Turns the game's sector value into a one-based index: 0 gives 1, and 1.7 truncates to 1
        /// and gives 2. Exactly -1 maps to 3; any other negative value, such as -2, goes through
        /// the cast and gives -1.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            if (base.NewData.Raw.mCurSector != -1f)
            {
                return ((int)base.NewData.Raw.mCurSector) + 1;
            }
            return 3;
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
            return 0.0;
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
        protected override double GD_Fuel()
        {
            return 0.0;
        }

        /// <summary>
        /// Maps the game's numeric gear to display text: 0 is "N", -1 is "R", and every other value
        /// is printed as is, so 3 gives "3" and -2 gives "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
            {
                return "N";
            }
            if (gear == -1)
            {
                return "R";
            }
            return gear.ToString();
        }

        /// <summary>
        /// mGear is stored as a float; the cast truncates before GetGear sees it, so 2.0 gives "2".
        /// </summary>
        protected override string GD_Gear()
        {
            return GetGear((int)base.NewData.Raw.mGear);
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

        [NotAvailable]
        protected override TimeSpan GD_LastLapTime()
        {
            return new TimeSpan(0L);
        }

        [NotAvailable]
        protected override double GD_MaxFuel()
        {
            return 0.0;
        }

        /// <summary>
        /// The maximum comes from mMaxEngineRPM; mRedLine is not read.
        /// </summary>
        protected override double GD_MaxRpm()
        {
            return base.NewData.Raw.mMaxEngineRPM;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_OilPressure()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_OilTemperature()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override int GD_PitLimiterOn()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Position()
        {
            return 0;
        }

        protected override double GD_RoadTemperature()
        {
            return base.NewData.Raw.mTrackTemp;
        }

        protected override double GD_Rpms()
        {
            return base.NewData.Raw.mEngineRPM;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return new TimeSpan(0L);
        }

        [NotAvailable]
        protected override string GD_SessionTypeName()
        {
            return "";
        }

        /// <summary>
        /// Multiplies mCarSpeed by 3.6: a stored 25 gives 90.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return base.NewData.Raw.mCarSpeed * 3.6;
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
            // Throttle is scaled to percent, like brake and clutch, which are multiplied by
            // 100.
            return (double)(base.NewData.Raw.mThrottle * 100f);
        }

        /// <summary>
        /// Returns 0 without the NotAvailable tag, while GD_CompletedLaps can report 1.
        /// </summary>
        protected override int GD_TotalLaps()
        {
            return 0;
        }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        /// <summary>
        /// Stage length from mTrackSize; GD_TrackPositionPercent divides mDistDone by this and
        /// treats zero or less as unknown.
        /// </summary>
        protected override double GD_TrackLength()
        {
            return base.NewData.Raw.mTrackSize;
        }

        /// <summary>
        /// The track name is the stage length as text, formatted with the current culture, so
        /// 9500.5 may become "9500.5" or "9500,5".
        /// </summary>
        protected override string GD_TrackName()
        {
            return base.NewData.Raw.mTrackSize.ToString();
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearRight()
        {
            return 0.0;
        }

        /// <summary>
        /// Each pressure is mPressure times 14.51, so 2.0 gives 29.02. Wheel indices are 0 front
        /// left, 1 front right, 2 rear left and 3 rear right, as in the temperature methods below.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft()
        {
            return base.NewData.Raw.mWheel[0].mPressure * 14.51;
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return base.NewData.Raw.mWheel[1].mPressure * 14.51;
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return base.NewData.Raw.mWheel[2].mPressure * 14.51;
        }

        protected override double GD_TyrePressureRearRight()
        {
            return base.NewData.Raw.mWheel[3].mPressure * 14.51;
        }

        /// <summary>
        /// The plain corner temperature is the core temperature; the Inner, Middle and Outer
        /// variants read mTreadTemperature indices 2, 1 and 0 respectively.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return base.NewData.Raw.mWheel[0].mCoreTemperature;
        }

        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return base.NewData.Raw.mWheel[0].mTreadTemperature[2];
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return base.NewData.Raw.mWheel[0].mTreadTemperature[1];
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return base.NewData.Raw.mWheel[0].mTreadTemperature[0];
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return base.NewData.Raw.mWheel[1].mCoreTemperature;
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return base.NewData.Raw.mWheel[1].mTreadTemperature[2];
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return base.NewData.Raw.mWheel[1].mTreadTemperature[1];
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return base.NewData.Raw.mWheel[1].mTreadTemperature[0];
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return base.NewData.Raw.mWheel[2].mCoreTemperature;
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return base.NewData.Raw.mWheel[2].mTreadTemperature[2];
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return base.NewData.Raw.mWheel[2].mTreadTemperature[1];
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return base.NewData.Raw.mWheel[2].mTreadTemperature[0];
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return base.NewData.Raw.mWheel[3].mCoreTemperature;
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return base.NewData.Raw.mWheel[3].mTreadTemperature[2];
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return base.NewData.Raw.mWheel[3].mTreadTemperature[1];
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return base.NewData.Raw.mWheel[3].mTreadTemperature[0];
        }

        /// <summary>
        /// Unavailable tyre wear reports 100 for every corner, unlike the other placeholders, which
        /// report 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_TyreWearFrontLeft()
        {
            return 100.0;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontRight()
        {
            return 100.0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearLeft()
        {
            return 100.0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearRight()
        {
            return 100.0;
        }

        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            return 0.0;
        }

        /// <summary>
        /// Supplies the newest struct from the shared-memory reader; no copy or check happens here,
        /// and PreParseData adds no step.
        /// </summary>
        protected override gRally_Telemetry GetNewRawData()
        {
            return base.datareader.Data();
        }

        /// <summary>
        /// Menus and pause use the same test: mIsOnTrack exactly 0 means not on track.
        /// IsGameRunning instead requires a positive value, so -1 reports neither in menus nor
        /// running.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return !(base.NewData.Raw.mIsOnTrack != 0f);
        }

        /// <summary>
        /// Identical to IsGameInMenus; the struct has no separate pause field.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return !(base.NewData.Raw.mIsOnTrack != 0f);
        }

        /// <summary>
        /// Reads a fresh sample from the reader rather than base.NewData and stores it in lastdata;
        /// it returns false while the reader is not running, and otherwise true only for a positive
        /// mIsOnTrack.
        /// </summary>
        protected override bool IsGameRunning()
        {
            if (base.datareader.IsRunning)
            {
                lastdata = base.datareader.Data();
                return (lastdata.mIsOnTrack > 0f);
            }
            return false;
        }

        /// <summary>
        /// Does nothing; all conversion happens inside the individual GD_ getters.
        /// </summary>
        protected override void PreParseData()
        {
        }
    }
}
