/*
 * Turns a telemetry struct read from a named shared-memory block into the values the
 * GameManagerBase getters return. The constructor creates and starts a SharedMemoryReader on that
 * block, and Exit stops it. GetNewRawData hands the base class the reader's current struct, and
 * each GD_ getter reads one field from NewData.Raw and changes its units or sign where needed.
 * Channels the struct does not carry are marked NotAvailable and return a fixed value such as 0,
 * -1, an empty string or null. Game state comes from m_iState and from whether the reader is
 * running.
 */
using GameReaderCommon;
using System;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;
using GameReaderCommon.Feedback;

namespace PibosoReader.Models.KRP
{
    [GamePakInstallManagerAttribute(@"_Addons\GamePlugins\KartRacingPro\install.pak")]
    public class KRPManager : GameManagerBase<SProxyData_t, SharedMemoryReader<SProxyData_t>>
    {
        /// <summary>
        /// Opens the reader and starts it right away, so reading begins as soon as the manager is
        /// built; Exit is the matching stop.
        /// </summary>
        public KRPManager() : base()
        {
            // The "Local\" prefix is the Windows namespace for objects local to the current
            // session, so the block is only found if the producer creates it under the same name
            // in that namespace.
            const string name = @"Local\SH_KRPProxyObject"; // Name of memory mapped file

            datareader = new SharedMemoryReader<SProxyData_t>(name);
            // Start has to run before IsGameRunning can report true, because that check returns
            // datareader.IsRunning.
            datareader.Start();
        }

        #region Not Available

        /// <summary>
        /// This and the other NotAvailable getters ignore the data and return a constant.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        /// <summary>
        /// Maps the raw gear number to display text: 0 gives "N", -1 gives "R", and any other value
        /// is printed as is, so 3 gives "3" and -2 gives "-2". Being static, it can be called
        /// without a manager instance.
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

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        /// <summary>
        /// Read from the event block, which GD_Gear also checks to detect a kart with no gearbox.
        /// </summary>
        protected override int GD_MaxGears()
        {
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

        #endregion

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        /// <summary>
        /// Stops the reader started in the constructor; after this IsGameRunning follows the
        /// reader's IsRunning.
        /// </summary>
        public override void Exit()
        {
            datareader.Stop();
        }

        /// <summary>
        /// Returns -1 rather than the 0 used by most other unavailable channels.
        /// </summary>
        [NotAvailable]
        protected override double GD_TrackPositionPercent()
        {
            return -1;
        }

        /// <summary>
        /// Builds an empty struct whose only set field is a four-element split array; all other
        /// fields keep their default values.
        /// </summary>
        public override SProxyData_t GetDataSample()
        {
            var sample = new SProxyData_t
            {
                m_sSplit = new SPluginsKartSplit_t[4]
            };

            return sample;
        }

        /// <summary>
        /// Any positive m_iState counts as in race, so state 1, which IsGamePaused treats as
        /// paused, also counts as in race.
        /// </summary>
        public override bool IsGameInRace()
        {
            {
                return NewData.Raw.m_iState > 0;
            }
        }

        /// <summary>
        /// Returns whatever the reader's Data() gives at the time of the call.
        /// </summary>
        protected override SProxyData_t GetNewRawData()
        {
            return datareader.Data();
        }

        /// <summary>
        /// Multiplying by 3.6 converts metres per second to km/h, so a reading of 20 becomes 72.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.m_sData.m_fSpeedometer * 3.6;
        }

        /// <summary>
        /// With zero gears in the event data the kart is shown in gear "1" whatever m_iGear holds;
        /// otherwise GetGear maps the value, so with 6 gears and m_iGear 0 the result is "N".
        /// </summary>
        protected override string GD_Gear()
        {
            if (NewData.Raw.m_sEvent.m_iNumberOfGears == 0)
            {
                return "1";
            }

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
        /// Always false, so no state is ever reported as a menu.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Only state 1 counts as paused; higher states are in race and not paused.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return NewData.Raw.m_iState == 1;
        }

        /// <summary>
        /// Game running is taken to mean the shared-memory reader is running.
        /// </summary>
        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        /// <summary>
        /// Left empty, so nothing runs before the getters read the data.
        /// </summary>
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
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Best and last lap times are read as milliseconds, while the current lap time below is
        /// read as seconds.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromMilliseconds(NewData.Raw.m_bestLapTime);
        }

        /// <summary>
        /// The input is scaled by 100, so 0.5 becomes 50; clutch and throttle use the same scaling.
        /// </summary>
        protected override double GD_Brake()
        {
            return NewData.Raw.m_sData.m_fInputBrake * 100;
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

        /// <summary>
        /// X is kept while Y and Z change sign, so a position of (10, 2, -5) is returned as (10,
        /// -2, 5).
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return new double[] { (double)NewData.Raw.m_sData.m_fPosX, (double)-NewData.Raw.m_sData.m_fPosY, (double)-NewData.Raw.m_sData.m_fPosZ };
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
            // Keeps the characters before the first NUL, so a name array "KART\0\0" gives "KART",
            // a leading NUL gives an empty string, and an array with no NUL is taken whole.
            return new String(NewData.Raw.m_sEvent.m_szKartName.TakeWhile(i => i != '\0').ToArray());
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.m_sData.m_fInputClutch * 100;
        }

        /// <summary>
        /// One less than the lap number, so lap 1 gives 0 completed laps and a lap number of 0
        /// gives -1.
        /// </summary>
        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.m_sLap.m_iLapNum - 1;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // The current lap time is in seconds and goes through the seconds helper, with null as
            // its second argument.
            return TimeSpanFromSeconds(NewData.Raw.m_fCurLapTime, null);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // Adds 1 to the split index, so a value of 0 is reported as sector 1.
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

        /// <summary>
        /// Uses the same millisecond conversion as GD_BestLapTime.
        /// </summary>
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromMilliseconds(NewData.Raw.m_lastLapTime);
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

        /// <summary>
        /// Always reports position 1.
        /// </summary>
        [NotAvailable]
        protected override int GD_Position()
        {
            return 1;
        }

        protected override double GD_RoadTemperature()
        {
            return NewData.Raw.m_sSession.m_fTrackTemperature;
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
            return NewData.Raw.m_sData.m_fInputThrottle * 100;
        }

        [NotAvailable]
        protected override int GD_TotalLaps()
        {
            return 0;
        }

        /// <summary>
        /// Returns null, while GD_TrackName always returns a string.
        /// </summary>
        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        protected override double GD_TrackLength()
        {
            return NewData.Raw.m_sEvent.m_fTrackLength;
        }

        protected override string GD_TrackName()
        {
            // Trims at the first NUL in the same way as GD_CarModel.
            return new String(NewData.Raw.m_sEvent.m_szTrackName.TakeWhile(i => i != '\0').ToArray());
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
        /// <summary>
        /// Pitch, roll and yaw are read through data.GameNewData rather than NewData, and each one
        /// changes sign, so a raw pitch of 0.1 is returned as -0.1.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return (double)-data.GameNewData.Raw.m_sData.m_fPitch;
        }

        protected override double GD_OrientationRoll()
        {
            return (double)-data.GameNewData.Raw.m_sData.m_fRoll;
        }

        protected override double GD_OrientationYaw()
        {
            return (double)-data.GameNewData.Raw.m_sData.m_fYaw;
        }

        /// <summary>
        /// 9.80665 is standard gravity in m/s², so the reading is converted from g; X also changes
        /// sign, so 0.5 becomes -4.903325.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return (double)-NewData.Raw.m_sData.m_fAccelerationX * 9.80665;
        }

        /// <summary>
        /// Surge uses the Z axis, with its sign changed and scaled by the same g factor as sway.
        /// </summary>
        protected override double? GD_AccelerationSurge()
        {
            return (double)-NewData.Raw.m_sData.m_fAccelerationZ * 9.80665;
        }

        protected override double? GD_AccelerationHeave()
        {
            // Heave uses the Y axis and, unlike sway and surge, keeps its sign.
            return (double)NewData.Raw.m_sData.m_fAccelerationY * 9.80665;
        }

        #region Feedback
        /// <summary>
        /// Marks seven feedback channels as supported; Surge and Heave are not set here even though
        /// getters for them exist above.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                YawPitchRoll = true,
                RPM = true,
                Speed = true,
                Coordinates = true,
                Sway = true,
            };
        }
        /// <summary>
        /// Only DefaultMaxSpeed is set, to 80; every other field keeps its default value.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            return new FeedbackData
            {
                DefaultMaxSpeed = 80,
            };
        }

        #endregion
    }
}
