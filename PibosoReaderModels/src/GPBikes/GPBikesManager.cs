/*
 * Reads GP Bikes telemetry from a named shared-memory block and maps the raw SProxyData_t snapshot
 * onto the GameManagerBase accessors. The constructor creates and starts a SharedMemoryReader,
 * GetNewRawData hands its current snapshot to the base class, and each GD_ method then reads
 * fields from NewData.Raw, scaling units or flipping axis signs on the way. The only state kept
 * between frames is bestLaptime: GD_BestLapTime updates it and the SessionRestart handler clears
 * it. The motion feedback rotates the world-frame velocity into the bike's frame using the yaw,
 * pitch and roll angles. Exit stops the reader started in the constructor.
 */
using GameReaderCommon;
using System;
using System.Linq;
using TaltaZa.Extensions;
using Feedback = GameReaderCommon.Feedback;

namespace PibosoReader.Models.GPBikes
{
    [GamePakInstallManager(@"_Addons\GamePlugins\GPBikes\install.pak")]
    public class GPBikesManager : GameManagerBase<SProxyData_t, SharedMemoryReader<SProxyData_t>>
    {
        /// <summary>
        /// Best lap seen so far in milliseconds, where 0 means no valid lap yet; only
        /// GD_BestLapTime raises or lowers it, and a session restart clears it.
        /// </summary>
        int bestLaptime;
        public GPBikesManager()
        {
            this.datareader = new SharedMemoryReader<SProxyData_t>("Local\\GPBProxyObject");
            // The reader is started as soon as it exists, so GetNewRawData and IsGameRunning
            // already have a live reader; Exit calls Stop on this same instance.
            this.datareader.Start();
            // Without this subscription, a best lap from an earlier session would persist, because
            // GD_BestLapTime only ever replaces the value with a smaller one.
            this.SessionRestart += GPBikesManager_SessionRestart;
        }

        private void GPBikesManager_SessionRestart(IGameManager manager)
        {
            // Back to 0 so the next positive lap time is accepted unconditionally as the new best.
            bestLaptime = 0;
        }

        /// <summary>
        /// Members marked NotAvailable read nothing from shared memory and return a fixed constant
        /// such as null, 0, 1, -1, an empty string or TimeSpan.Zero.
        /// </summary>
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        /// <summary>
        /// Maps the raw gear number to display text: 0 gives "N", -1 gives "R", and any other value
        /// is printed as-is, so 4 gives "4" and -2 gives "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
                return "N";

            if (gear == -1)
                return "R";

            return gear.ToString();
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        public override void Exit()
        {
            this.datareader.Stop();
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }
        protected override int GD_MaxGears()
        {
            // Taken from the event block rather than the per-frame data, so it stays the same for
            // the whole event.
            return this.NewData.Raw.m_sEvent.m_iNumberOfGears;
        }

        public override SProxyData_t GetDataSample()
        {
            // The struct is boxed into an object variable because FillSharedMemory takes it by ref
            // as object; the cast on return unboxes whatever the helper left in it.
            object d = new SProxyData_t();
            SharedMemoryHelper.FillSharedMemory(ref d);
            return (SProxyData_t)d;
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

        public override bool IsGameInRace()
        {
            // Any positive state counts as in race, so state 1 makes this true and IsGamePaused
            // true at the same time.
            return this.NewData.Raw.m_iState > 0;
        }

        protected override SProxyData_t GetNewRawData()
        {
            // Returns whatever snapshot the shared-memory reader currently holds; every
            // NewData.Raw field read below comes from this copy.
            return this.datareader.Data();
        }

        protected override double GD_SpeedKmh()
        {
            // The speedometer value is treated as metres per second and scaled to km/h, for
            // example 20 m/s becomes 72 km/h.
            return this.NewData.Raw.m_sData.m_fSpeedometer * 3.6;
        }

        protected override string GD_Gear()
        {
            // When the event reports zero gears, the display is fixed at "1" and m_iGear is
            // ignored; otherwise GetGear formats the raw gear number.
            if (this.NewData.Raw.m_sEvent.m_iNumberOfGears == 0)
                return "1";

            return GetGear(this.NewData.Raw.m_sData.m_iGear);
        }

        protected override double GD_Rpms()
        {
            return this.NewData.Raw.m_sData.m_iRPM;
        }

        protected override double GD_MaxRpm()
        {
            return this.NewData.Raw.m_sEvent.m_iMaxRPM;
        }

        protected override bool IsGameInMenus()
        {
            // Menus are never reported, so the base class relies only on the paused, running and
            // in-race checks.
            return false;
        }
        protected override bool IsGamePaused()
        {
            return this.NewData.Raw.m_iState == 1;
        }

        protected override bool IsGameRunning()
        {
            // Reflects the reader's state rather than anything in the game data, so it stays true
            // for as long as the reader runs.
            return this.datareader.IsRunning;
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
            return this.NewData.Raw.m_sSession.m_fAirTemperature;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return TimeSpan.Zero;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            // Keeps the smallest positive lap time seen. Example: with a best of 0 and a lap of
            // 95000 the best becomes 95000; a lap of 93500 then lowers it, and a lap of 96000
            // leaves it unchanged. Zero or negative lap times are ignored. The update only happens
            // when this getter is called, so frames between calls are never examined.
            if(this.NewData.Raw.m_sLap.m_iLapTime > 0 && (this.bestLaptime == 0 || this.bestLaptime > this.NewData.Raw.m_sLap.m_iLapTime))
                this.bestLaptime = this.NewData.Raw.m_sLap.m_iLapTime;

            return this.TimeSpanFromMilliseconds(this.bestLaptime);
        }

        protected override double GD_Brake()
        {
            // Front and rear brake inputs each lie in [0, 1]; the larger one is scaled to a
            // percentage, so front 0.4 and rear 0.7 give 70.
            return Math.Max(this.NewData.Raw.m_sData.m_fFrontBrake, this.NewData.Raw.m_sData.m_fRearBrake) * 100;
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
            // X and Y are passed through, but Z is negated, which flips the +Z-forward axis
            // described on the struct field.
            return new double[]
            {
                this.NewData.Raw.m_sData.m_fPosX,
                this.NewData.Raw.m_sData.m_fPosY,
                -this.NewData.Raw.m_sData.m_fPosZ,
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
            // The fixed 100-char buffer is cut at the first NUL character, so trailing padding is
            // dropped; a buffer with no NUL yields all 100 characters.
            return new String(this.NewData.Raw.m_sEvent.m_szBikeName.TakeWhile(i => i != '\0').ToArray());
        }

        protected override double GD_Clutch()
        {
            // Clutch input in [0, 1] is scaled to a percentage, for example 0.25 gives 25.
            return this.NewData.Raw.m_sData.m_fClutch * 100;
        }

        protected override int GD_CompletedLaps()
        {
            // Lap number minus one, so the first lap (m_iLapNum 1) reports 0 completed laps, and a
            // lap number of 0 gives -1.
            return this.NewData.Raw.m_sLap.m_iLapNum - 1;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Unlike the lap fields, which are integer milliseconds, the current lap time is a
            // float in seconds, so it uses the seconds conversion.
            return TimeSpanFromSeconds(NewData.Raw.m_fCurLapTime);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // Shifts the raw split counter up by one, so a raw value of 0 reports sector 1.
            return this.NewData.Raw.m_iSplit + 1;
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
            return this.NewData.Raw.m_sData.m_fFuel;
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
            // Reads the same m_iLapTime field that GD_BestLapTime compares, interpreted as
            // milliseconds.
            return this.TimeSpanFromMilliseconds(this.NewData.Raw.m_sLap.m_iLapTime);
        }

        protected override double GD_MaxFuel()
        {
            return this.NewData.Raw.m_sEvent.m_fMaxFuel;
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
            // Position is fixed at 1 regardless of the session.
            return 1;
        }

        protected override double GD_RoadTemperature()
        {
            return this.NewData.Raw.m_sSession.m_fTrackTemperature;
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
            return this.NewData.Raw.m_sData.m_fThrottle * 100;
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
            return this.NewData.Raw.m_sEvent.m_fTrackLength;
        }

        [NotAvailable]
        protected override double GD_TrackPositionPercent()
        {
            // A value of -1 is returned here instead of a fraction of the lap.
            return -1;
        }

        protected override string GD_TrackName()
        {
            // Trimmed at the first NUL in the same way as GD_CarModel.
            return new String(this.NewData.Raw.m_sEvent.m_szTrackName.TakeWhile(i => i != '\0').ToArray());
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
            return this.NewData.Raw.m_sData.m_fWaterTemperature;
        }

        protected override double GD_OrientationPitch()
        {
            // Pitch and roll are sign-flipped while yaw is passed through; GetLocalVelocity
            // negates pitch again, so the rotation it builds uses the raw pitch but the negated
            // roll.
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

        protected override double? GD_AccelerationSway()
        {
            // Each acceleration component is multiplied by 9.80665 (standard gravity); sway and
            // surge also flip the sign of X and Z, so a raw X of 1.0 gives -9.80665.
            return -this.NewData.Raw.m_sData.m_fAccelerationX * 9.80665;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -this.NewData.Raw.m_sData.m_fAccelerationZ * 9.80665;
        }

        protected override double? GD_AccelerationHeave()
        {
            return this.NewData.Raw.m_sData.m_fAccelerationY * 9.80665;
        }

        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            // Every feedback channel is declared available except WheelsOnKerbs; GD_FeedbackData
            // fills only the suspension, rumble and local-velocity values itself.
            return new Feedback.FeedbackCapabilities()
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
                WheelsOnKerbs = false,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true
            };
        }

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            // Computed once per call so that all three LocalVelocity components come from the same
            // rotation.
            var localVelocity = GetLocalVelocity(this.NewData);
            // The bike arrays hold two entries, index 0 for the front and index 1 for the rear, so
            // each index feeds both wheels on its axle. A wheel rumbles (1) when its material id
            // is 5, 6 or 7 and is 0 otherwise. LocalVelocity receives the components in the order
            // Z, X, Y.
            return new Feedback.FeedbackData()
            {
                DefaultMaxSpeed = 80,
                FrontLeftSuspensionVelocity = this.NewData.Raw.m_sData.m_afSuspVelocity[0],
                FrontRightSuspensionVelocity = this.NewData.Raw.m_sData.m_afSuspVelocity[0],
                RearLeftSuspensionVelocity = this.NewData.Raw.m_sData.m_afSuspVelocity[1],
                RearRightSuspensionVelocity = this.NewData.Raw.m_sData.m_afSuspVelocity[1],
                FrontLeftWheelRumble = this.NewData.Raw.m_sData.m_aiWheelMaterial[0].In(5, 6, 7) ? 1 : 0,
                FrontRightWheelRumble = this.NewData.Raw.m_sData.m_aiWheelMaterial[0].In(5, 6, 7) ? 1 : 0,
                RearLeftWheelRumble = this.NewData.Raw.m_sData.m_aiWheelMaterial[1].In(5, 6, 7) ? 1 : 0,
                RearRightWheelRumble = this.NewData.Raw.m_sData.m_aiWheelMaterial[1].In(5, 6, 7) ? 1 : 0,
                LocalVelocity = new Feedback.LocalVelocity(localVelocity.Z, localVelocity.X, localVelocity.Y)
            };
        }

        /// <summary>
        /// Takes all three world-frame velocity components, not the speedometer, passes them to
        /// ToSpeed and scales the result by 3.6.
        /// </summary>
        protected override double? GD_GroundSpeedKmH() => Feedback.FeedbackData.ToSpeed(this.data.GameNewData.Raw.m_sData.m_fVelocityX, this.data.GameNewData.Raw.m_sData.m_fVelocityY, this.data.GameNewData.Raw.m_sData.m_fVelocityZ) * 3.6;

        /// <summary>
        /// Builds the world velocity vector and converts the three orientation angles to radians.
        /// Because GD_OrientationPitch already negates the raw value, the extra minus here restores
        /// the raw pitch, while roll keeps its negated sign and yaw stays raw.
        /// </summary>
        private System.Numerics.Vector3 GetLocalVelocity(StatusData<SProxyData_t> data)
        {
            var worldVelocity = new System.Numerics.Vector3(data.Raw.m_sData.m_fVelocityX, data.Raw.m_sData.m_fVelocityY, data.Raw.m_sData.m_fVelocityZ);
            var yaw = (float)GeometryUtilities.DegreeToRadian((float)this.GD_OrientationYaw());
            var pitch = (float)GeometryUtilities.DegreeToRadian(-(float)this.GD_OrientationPitch());
            var roll = (float)GeometryUtilities.DegreeToRadian((float)this.GD_OrientationRoll());
            var localVelocity = WorldToLocalVelocity(worldVelocity, yaw, pitch, roll);

            return localVelocity;
        }

        static System.Numerics.Vector3 WorldToLocalVelocity(System.Numerics.Vector3 worldVelocity, float yaw, float pitch, float roll)
        {
            // System.Numerics uses row vectors, so in the product below the roll rotation applies
            // first, then pitch, then yaw.
            var yawMatrix = System.Numerics.Matrix4x4.CreateRotationY(yaw);
            var pitchMatrix = System.Numerics.Matrix4x4.CreateRotationX(pitch);
            var rollMatrix = System.Numerics.Matrix4x4.CreateRotationZ(roll);

            var rotationMatrix = rollMatrix * pitchMatrix * yawMatrix;

            // The product contains only rotations, so its transpose is its inverse and maps world
            // vectors into the bike frame. Example: yaw 90 degrees with no pitch or roll turns a
            // world velocity of (0, 0, 10) into (-10, 0, 0), which GD_FeedbackData then passes on
            // as (0, -10, 0).
            var inverseMatrix = System.Numerics.Matrix4x4.Transpose(rotationMatrix);

            return System.Numerics.Vector3.Transform(worldVelocity, inverseMatrix);
        }
    }
}
