/*
 * Reads kart telemetry from a named shared-memory block and maps it onto the common game-data
 * getters that the base manager calls. The constructor creates and starts the reader,
 * GetNewRawData takes a snapshot from it on each update, and the GD_ getters then read fields of
 * NewData.Raw, scaling or reformatting them where units differ. Channels the block does not carry
 * are marked NotAvailable and return fixed values. The orientation getters also feed the feedback
 * path, which rotates the world-frame velocity into the kart's own frame. Exit stops the reader,
 * so it pairs with the start done in the constructor.
 */
using System;
using GameReaderCommon;
using System.Linq;
using System.Numerics;
using GameReaderCommon.Feedback;

namespace PibosoReader.Models.KRP
{
    [GamePakInstallManager(@"_Addons\GamePlugins\KartRacingPro\install.pak", null, null)]
    public class KRPManager : GameManagerBase<SProxyData_t, SharedMemoryReaderLegacy<SProxyData_t>>
    {
        #region Standalone-related

        [NotAvailable()]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        [NotAvailable()]
        protected override double GD_Handbrake()
        {
            return 0.0;
        }

        /// <summary>
        /// Formats a raw gear number for display: 0 gives "N", -1 gives "R", and any other value is
        /// printed as is, so 3 gives "3" and -2 gives "-2".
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

        [NotAvailable()]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        /// <summary>
        /// The gear count comes from the event block, the same field GD_Gear checks for zero.
        /// </summary>
        protected override int GD_MaxGears()
        {
            return NewData.Raw.m_sEvent.m_iNumberOfGears;

        }

        [NotAvailable()]
        public override int GD_TurnIndicatorLeft()
        {
            return 0;
        }

        [NotAvailable()]
        public override int GD_TurnIndicatorRight()
        {
            return 0;
        } 
        
        #endregion

        #region Constructors

        /// <summary>
        /// The reader is started here, and Exit is the only place shown that stops it. Until a
        /// sample arrives, the getters read whatever the reader returns as data.
        /// </summary>
        public KRPManager()
        {

            this.datareader = new SharedMemoryReaderLegacy<SProxyData_t>("Local\\SH_KRPProxyObject");
            this.datareader.Start();
        }

        #endregion Constructors

        #region Fields
        #endregion Fields

        #region Game related methods

        [NotAvailable()]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        public override void Exit()
        {
            base.datareader.Stop();
        }

        /// <summary>
        /// -1.0 is returned in place of a fraction, so callers must not treat it as a position on
        /// the lap.
        /// </summary>
        [NotAvailable()]
        protected override double GD_TrackPositionPercent()
        {
            return -1.0;
        }

        /// <summary>
        /// Returns an otherwise default struct whose split member is set to a four-element array.
        /// Code that reads m_sSplit from a sample therefore finds an array rather than the null a
        /// default struct field would hold.
        /// </summary>
        public override SProxyData_t GetDataSample()
        {

            var data = new SProxyData_t();
            data.m_sSplit = new SPluginsKartSplit_t[4];
           

            return data;
        }

        /// <summary>
        /// Any positive state counts as in race. That includes state 1, which IsGamePaused also
        /// treats as paused, so a paused session is reported as both in race and paused.
        /// </summary>
        public override bool IsGameInRace()
        {
            return NewData.Raw.m_iState > 0;
        }

        /// <summary>
        /// Each update pulls the latest snapshot from the shared-memory reader, and every GD_
        /// getter reads from that snapshot through NewData.
        /// </summary>
        protected override SProxyData_t GetNewRawData()
        {
            return datareader.Data();
        }

        /// <summary>
        /// The factor 3.6 turns metres per second into km/h, so a speedometer value of 10 gives 36.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.m_sData.m_fSpeedometer * 3.6;
        }

        /// <summary>
        /// When the event reports zero gears, this returns "1" instead of formatting the gear
        /// field. Otherwise GetGear maps 0 to "N" and -1 to "R".
        /// </summary>
        protected override string GD_Gear()
        {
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
        /// Menus are never reported, so the state field alone decides between running, paused and
        /// in race.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return NewData.Raw.m_iState == 1;
        }

        /// <summary>
        /// Running follows the reader's own running flag, not any field of the data, so it stays
        /// true for as long as the reader runs.
        /// </summary>
        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
            // Nothing to do.
        }

        [NotAvailable()]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        protected override double GD_AirTemperature()
        {
            return NewData.Raw.m_sSession.m_fAirTemperature;
        }

        /// <summary>
        /// The nullable result is TimeSpan.Zero here rather than null.
        /// </summary>
        [NotAvailable()]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// The best lap is stored in milliseconds, while GD_CurrentLapTime reads its field in
        /// seconds, so each getter uses the matching conversion helper.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromMilliseconds(NewData.Raw.m_bestLapTime);
        }

        /// <summary>
        /// Input is scaled by 100, so a brake input of 0.5 becomes 50. Throttle and clutch use the
        /// same scaling.
        /// </summary>
        protected override double GD_Brake()
        {
            return NewData.Raw.m_sData.m_fInputBrake * 100;
        }

        [NotAvailable()]
        protected override double? GD_BrakeBias()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_BrakeTemperatureRearRight()
        {
            return 0.0;
        }

        /// <summary>
        /// X and Y are passed through and Z is negated, so a raw position of (10, 2, 5) becomes
        /// (10, 2, -5).
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return new double[] { NewData.Raw.m_sData.m_fPosX, (double)NewData.Raw.m_sData.m_fPosY, -(double)NewData.Raw.m_sData.m_fPosZ };
        }

        [NotAvailable()]
        protected override double GD_CarDamage1()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_CarDamage2()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_CarDamage3()
        {
            return 0.0;
        }
        
        [NotAvailable()]
        protected override double GD_CarDamage4()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_CarDamage5()
        {
            return 0.0;
        }

        /// <summary>
        /// The kart name is a fixed char array padded with NUL characters. TakeWhile stops at the
        /// first '\0', and if there is no NUL the whole array becomes the name.
        /// </summary>
        protected override string GD_CarModel()
        {
            return new string(NewData.Raw.m_sEvent.m_szKartName.TakeWhile(i => i != '\0').ToArray());
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.m_sData.m_fInputClutch * 100;
        }

        /// <summary>
        /// The lap field counts the current lap, so 1 is subtracted. A lap number of 0 yields -1.
        /// </summary>
        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.m_sLap.m_iLapNum - 1;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.m_fCurLapTime);
        }

        /// <summary>
        /// Adds one to the split index, so a split value of 0 is reported as sector 1.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            return NewData.Raw.m_iSplit + 1;
        }

        [NotAvailable()]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        [NotAvailable()]
        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }

        [NotAvailable()]
        protected override int GD_DRSAvailable()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_DRSEnabled()
        {
            return 0;
        }

        [NotAvailable()]
        protected override double GD_EngineTorque()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override int GD_Flag_Black()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_Blue()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_Checkered()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_White()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_Yellow()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.m_sData.m_fFuel;
        }

        [NotAvailable()]
        protected override int GD_IsInPit()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_IsInPitLane()
        {
            return 0;
        }

        /// <summary>
        /// The last lap field is in milliseconds, the same unit as the best lap.
        /// </summary>
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromMilliseconds(NewData.Raw.m_lastLapTime);
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.m_sEvent.m_fMaxFuel;
        }

        [NotAvailable()]
        protected override double GD_MaxTurbo()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_OilPressure()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_OilTemperature()
        {
            return 0.0;
        }
        
        [NotAvailable()]
        protected override int GD_PitLimiterOn()
        {
            return 0;
        }

        /// <summary>
        /// With no position in the data, the kart is always reported as first.
        /// </summary>
        [NotAvailable()]
        protected override int GD_Position()
        {
            return 1;
        }

        protected override double GD_RoadTemperature()
        {
            return NewData.Raw.m_sSession.m_fTrackTemperature;
        }

        [NotAvailable()]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }

        [NotAvailable()]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// An empty string stands for an unknown session type here, while GD_TrackConfig returns
        /// null.
        /// </summary>
        [NotAvailable()]
        protected override string GD_SessionTypeName()
        {
            return "";
        }

        [NotAvailable()]
        protected override int GD_TCActive()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.m_sData.m_fInputThrottle * 100;
        }

        [NotAvailable()]
        protected override int GD_TotalLaps()
        {
            return 0;
        }

        [NotAvailable()]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        protected override double GD_TrackLength()
        {
            return NewData.Raw.m_sEvent.m_fTrackLength;
        }

        /// <summary>
        /// The track name is trimmed at the first NUL in the same way as the kart name.
        /// </summary>
        protected override string GD_TrackName()
        {
            return new string(NewData.Raw.m_sEvent.m_szTrackName.TakeWhile(i => i != '\0').ToArray());
        }

        [NotAvailable()]
        protected override double GD_Turbo()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreDirtRearRight()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyrePressureFrontLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyrePressureFrontRight()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyrePressureRearLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyrePressureRearRight()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureFrontRight()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureRearLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureRearRight()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreWearFrontLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreWearFrontRight()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreWearRearLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyreWearRearRight()
        {
            return 0.0;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.m_sData.m_fWaterTemperature;
        }

        /// <summary>
        /// Pitch and roll are negated here, and GetLocalVelocity relies on these signs. These three
        /// orientation getters read through this.data.GameNewData, not the NewData property the
        /// other getters use.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return -this.data.GameNewData.Raw.m_sData.m_fPitch;
        }

        protected override double GD_OrientationRoll()
        {
            return -this.data.GameNewData.Raw.m_sData.m_fRoll;
        }

        protected override double GD_OrientationYaw()
        {
            return this.data.GameNewData.Raw.m_sData.m_fYaw;
        }


        /// <summary>
        /// The factor 9.80665 scales an acceleration in g to metres per second squared. Sway
        /// negates X, surge negates Z and heave keeps Y, so a raw X of 1.0 gives a sway of
        /// -9.80665.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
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

        /// <summary>
        /// Each flag set here matches a channel this class fills with real data: inputs,
        /// orientation, accelerations, coordinates, ground speed and local velocity.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                RPM = true,
                Speed = true,
                Coordinates = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true
            };
        }

        /// <summary>
        /// The speed comes from all three world velocity components, not from the speedometer
        /// field, and is then scaled by 3.6 like GD_SpeedKmh.
        /// </summary>
        protected override double? GD_GroundSpeedKmH() {

            return FeedbackData.ToSpeed(NewData.Raw.m_sData.m_fVelocityX, NewData.Raw.m_sData.m_fVelocityY, NewData.Raw.m_sData.m_fVelocityZ) * 3.6;
        }

        /// <summary>
        /// The kart-frame vector is repacked in the order Z, X, Y when building LocalVelocity, so
        /// the local Z component takes the first slot. 80 is set as the default maximum speed for
        /// feedback.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            var localVelocity = GetLocalVelocity(NewData);
            return new FeedbackData()
            {
                DefaultMaxSpeed = 80,
                LocalVelocity = new GameReaderCommon.Feedback.LocalVelocity(localVelocity.Z, localVelocity.X, localVelocity.Y)
            };
        }

        /// <summary>
        /// The angles come back through the orientation getters, not from the raw fields. Pitch is
        /// negated once more, so it ends up as the raw pitch; roll keeps the getter's sign, so it
        /// is the negated raw roll; yaw is used as is. All three are passed to DegreeToRadian, so
        /// they are taken to be degrees. Changing the sign in GD_OrientationPitch or
        /// GD_OrientationRoll also changes this result.
        /// </summary>
        private Vector3 GetLocalVelocity(StatusData<SProxyData_t> data)
        {
            var worldVelocity = new Vector3(
                data.Raw.m_sData.m_fVelocityX,
                data.Raw.m_sData.m_fVelocityY,
                data.Raw.m_sData.m_fVelocityZ);
            var yaw = (float)GeometryUtilities.DegreeToRadian((float)this.GD_OrientationYaw());
            var pitch = (float)GeometryUtilities.DegreeToRadian(-(float)this.GD_OrientationPitch());
            var roll = (float)GeometryUtilities.DegreeToRadian((float)this.GD_OrientationRoll());
            return WorldToLocalVelocity(worldVelocity, yaw, pitch, roll);

         }

        /// <summary>
        /// Builds the kart orientation as roll times pitch times yaw. With the row-vector
        /// convention of System.Numerics, Vector3.Transform applies roll first, then pitch, then
        /// yaw. The transpose of a pure rotation matrix is its inverse, so transforming by it takes
        /// a world vector into the kart frame.
        /// </summary>
        private static Vector3 WorldToLocalVelocity(Vector3 worldVelocity, float yaw, float pitch, float roll)
        {

            var rotationY = Matrix4x4.CreateRotationY(yaw);
            var rotationX = Matrix4x4.CreateRotationX(pitch);
            var rotationZ = Matrix4x4.CreateRotationZ(roll);
            // The order of the factors matters, because rotations do not commute. Swapping them
            // changes the local vector whenever more than one angle is non-zero.
            var combinedRotation = rotationZ * rotationX * rotationY;
            var invertedCombinedRotation = Matrix4x4.Transpose(combinedRotation);
            // Example with yaw at 90 degrees and no pitch or roll: the transposed Y rotation maps
            // world velocity (1, 0, 0) to local (0, 0, 1). GD_FeedbackData then passes that vector
            // to LocalVelocity as (1, 0, 0).
            return Vector3.Transform(worldVelocity, invertedCombinedRotation);
        }


        #endregion Game related methods
    }
}
