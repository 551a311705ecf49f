/*
 * Reads MX Bikes telemetry from a named shared-memory block and maps it onto the common game-data
 * interface of the base manager. The constructor opens and starts a legacy shared-memory reader,
 * and GetNewRawData hands that reader's latest sample to the base manager, which exposes it as
 * NewData for the GD_ overrides. Those overrides convert units, flip axis signs and trim text
 * buffers, and GD_FeedbackData builds feedback values from the same sample. Values the block does
 * not carry are marked NotAvailable and return fixed defaults. The only state kept across samples
 * is the best lap, which a session restart clears.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using GameReaderCommon;
using TaltaZa;
using GameReaderCommon.Feedback;
using System.Numerics;
using TaltaZa.Extensions;

namespace PibosoReader.Models.MXBikes
{
    [GamePakInstallManager(@"_Addons\GamePlugins\MXBikes\install.pak")]
    public class MXBikesManager : GameManagerBase<SProxyData_t, SharedMemoryReaderLegacy<SProxyData_t>>
    {
        /// <summary>
        /// Best lap in milliseconds since construction or the last session restart, with 0 meaning
        /// none yet; it changes only when GD_BestLapTime runs.
        /// </summary>
        private int bestLaptime = 0;

        [NotAvailable]
		public override bool? GD_PushToPassActive() => null;

		[NotAvailable]
		protected override double GD_Handbrake() => 0;

		/// <summary>
		/// Turns the game's gear number into display text: 0 gives "N", -1 gives "R", and any other
		/// value prints as is, so 3 gives "3" and -2 gives "-2".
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
		/// The gear count comes from the event block rather than the per-frame data block.
		/// </summary>
		protected override int GD_MaxGears() => base.NewData.Raw.m_sEvent.m_iNumberOfGears;

		[NotAvailable]
		public override int GD_TurnIndicatorLeft() => 0;

		[NotAvailable]
		public override int GD_TurnIndicatorRight() => 0;

		/// <summary>
		/// The reader opens the object by name and starts at once, so IsGameRunning follows the
		/// reader's state from construction on; the SessionRestart subscription lets the best lap
		/// be cleared between sessions.
		/// </summary>
		public MXBikesManager()
        {
            this.datareader = new SharedMemoryReaderLegacy<SProxyData_t>("Local\\MXBProxyObject");
            datareader.Start();
            SessionRestart += GPBikesManager_SessionRestart;
        }

        private void GPBikesManager_SessionRestart(IGameManager manager)
        {
            // Clearing to 0 makes the next positive lap time become the new best.
            bestLaptime = 0;
        }
		[NotAvailable]
		protected override int? GD_EngineMap() => null;

		/// <summary>
		/// Stops the reader started in the constructor.
		/// </summary>
		public override void Exit()
        {
			datareader.Stop();
		}
        public override SProxyData_t GetDataSample()
        {
            // The struct is boxed into an object so the helper can fill it through a ref object
            // parameter; the boxed value is then unboxed and returned.
            object raw = new SProxyData_t();
            SharedMemoryHelper.FillSharedMemory(ref raw);
            return (SProxyData_t)raw;
        }

        /// <summary>
        /// Any state above 0 counts as in race, so state 1, which IsGamePaused treats as paused,
        /// still counts as in race.
        /// </summary>
        public override bool IsGameInRace() => base.NewData.Raw.m_iState > 0;

        protected override SProxyData_t GetNewRawData()
        {
            return datareader.Data();
        }

        /// <summary>
        /// The 3.6 factor converts metres per second to km/h, so 10 becomes 36.
        /// </summary>
        protected override double GD_SpeedKmh() => base.NewData.Raw.m_sData.m_fSpeedometer * 3.6;

        protected override string GD_Gear()
        {
            // When the event reports no gears, the gear always shows "1" whatever m_iGear holds.
            if (base.NewData.Raw.m_sEvent.m_iNumberOfGears == 0)
                return "1";
            else
                return GetGear(base.NewData.Raw.m_sData.m_iGear);
        }

        protected override double GD_Rpms() => base.NewData.Raw.m_sData.m_iRPM;

		protected override double GD_MaxRpm() => base.NewData.Raw.m_sEvent.m_iMaxRPM;

		/// <summary>
		/// Menus are never reported; only the race and pause checks on m_iState tell states apart.
		/// </summary>
		protected override bool IsGameInMenus() => false;

		protected override bool IsGamePaused() => base.NewData.Raw.m_iState == 1;

		protected override bool IsGameRunning() => datareader.IsRunning;

        protected override void PreParseData() { }/* do nothing*/

		[NotAvailable]
		protected override int GD_ABSActive() => 0;

		[NotAvailable]
		protected override int GD_ABSLevel() => 0;
        protected override double GD_AirTemperature() => base.NewData.Raw.m_sSession.m_fAirTemperature;
        [NotAvailable]
		protected override TimeSpan? GD_AllTimeBest() => TimeSpan.Zero;
        /// <summary>
        /// Keeps a running minimum of the last lap time in milliseconds and ignores zero or
        /// negative times. Starting from 0, a 62000 lap sets 62000, a 61500 lap lowers it to 61500,
        /// and a 63000 lap leaves 61500. A lap that is replaced before this method is next called
        /// is never compared.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            if (base.NewData.Raw.m_sLap.m_iLapTime > 0 && (bestLaptime == 0 || bestLaptime > base.NewData.Raw.m_sLap.m_iLapTime))
            {
                bestLaptime = base.NewData.Raw.m_sLap.m_iLapTime;
            }
            return TimeSpanFromMilliseconds(bestLaptime);
        }
        protected override double GD_Brake()
        {
            // The bike has separate front and rear brakes, so the harder-applied one is used and
            // scaled to percent; 0.3 and 0.7 give 70.
            return Math.Max(base.NewData.Raw.m_sData.m_fFrontBrake, base.NewData.Raw.m_sData.m_fRearBrake) * 100;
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
        /// <summary>
        /// X and Y pass through and Z is negated.
        /// </summary>
        protected override double[] GD_CarCoordinates() => new double[] { base.NewData.Raw.m_sData.m_fPosX, base.NewData.Raw.m_sData.m_fPosY, -base.NewData.Raw.m_sData.m_fPosZ };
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
        /// The name is a zero-terminated character buffer; TakeWhile stops at the first zero so
        /// padding is dropped, and a buffer with no zero is taken whole.
        /// </summary>
        protected override string GD_CarModel() => new String(base.NewData.Raw.m_sEvent.m_szBikeName.TakeWhile(i => i != 0).ToArray());
		protected override double GD_Clutch() => base.NewData.Raw.m_sData.m_fClutch * 100;
        /// <summary>
        /// One is subtracted from the lap number, so lap number 1 gives 0 completed laps and lap
        /// number 0 gives -1.
        /// </summary>
        protected override int GD_CompletedLaps() => base.NewData.Raw.m_sLap.m_iLapNum - 1;
        /// <summary>
        /// The current lap time is a float in seconds, unlike the millisecond integers of the lap
        /// block.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime() => TimeSpanFromSeconds(base.NewData.Raw.m_fCurLapTime);
		/// <summary>
		/// The split index is shifted by one, so split 0 becomes sector 1.
		/// </summary>
		protected override int GD_CurrentSectorIndex() => base.NewData.Raw.m_iSplit + 1;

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
        protected override double GD_Fuel() => base.NewData.Raw.m_sData.m_fFuel;

		[NotAvailable]
		protected override int GD_IsInPit() => 0;

		[NotAvailable]
		protected override int GD_IsInPitLane() => 0;

		/// <summary>
		/// The same millisecond field feeds GD_BestLapTime's running minimum.
		/// </summary>
		protected override TimeSpan GD_LastLapTime() => TimeSpanFromMilliseconds(base.NewData.Raw.m_sLap.m_iLapTime);
		protected override double GD_MaxFuel() => base.NewData.Raw.m_sEvent.m_fMaxFuel;

		[NotAvailable]
		protected override double GD_MaxTurbo() => 0;

		[NotAvailable]
		protected override double GD_OilPressure() => 0;

		[NotAvailable]
		protected override double GD_OilTemperature() => 0;

		[NotAvailable]
		protected override int GD_PitLimiterOn() => 0;

		/// <summary>
		/// Position is fixed at 1.
		/// </summary>
		[NotAvailable]
		protected override int GD_Position() => 1;

		[NotAvailable]
		protected override double GD_RoadTemperature() => 0;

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
		protected override double GD_Throttle() => base.NewData.Raw.m_sData.m_fThrottle * 100;

		[NotAvailable]
		protected override int GD_TotalLaps() => 0;

		[NotAvailable]
		protected override string GD_TrackConfig() => null;

		protected override double GD_TrackLength() => base.NewData.Raw.m_sEvent.m_fTrackLength;

		/// <summary>
		/// -1 is returned for the track position.
		/// </summary>
		[NotAvailable]
		protected override double GD_TrackPositionPercent() => -1;

		/// <summary>
		/// Trimmed at the first zero character like the bike name.
		/// </summary>
		protected override string GD_TrackName() => new String(base.NewData.Raw.m_sEvent.m_szTrackName.TakeWhile(i => i != 0).ToArray());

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
        protected override double GD_WaterTemperature() => base.NewData.Raw.m_sData.m_fWaterTemperature;
        /// <summary>
        /// Pitch and roll are negated and yaw is passed through; these three read data.GameNewData
        /// rather than base.NewData.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return -(data.GameNewData.Raw.m_sData.m_fPitch);
        }
        protected override double GD_OrientationRoll()
        {
            return -(data.GameNewData.Raw.m_sData.m_fRoll);
        }
        protected override double GD_OrientationYaw()
        {
            return data.GameNewData.Raw.m_sData.m_fYaw;
        }
		/// <summary>
		/// The acceleration fields are multiplied by standard gravity to give metres per second
		/// squared, so 0.5 becomes about 4.9; X and Z are negated while Y keeps its sign.
		/// </summary>
		protected override double? GD_AccelerationSway() => -(base.NewData.Raw.m_sData.m_fAccelerationX) * 9.80665;

		protected override double? GD_AccelerationSurge() => -(base.NewData.Raw.m_sData.m_fAccelerationZ) * 9.80665;

		protected override double? GD_AccelerationHeave() => (base.NewData.Raw.m_sData.m_fAccelerationY) * 9.80665;

		/// <summary>
		/// The same flags are returned whatever contextual is.
		/// </summary>
		protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
		{
			FeedbackCapabilities result = new()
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
				LocalVelocity = true
			};
			return result;
		}

		/// <summary>
		/// The three velocity components are combined by FeedbackData.ToSpeed and scaled by 3.6
		/// like GD_SpeedKmh.
		/// </summary>
		protected override double? GD_GroundSpeedKmH() => FeedbackData.ToSpeed(base.NewData.Raw.m_sData.m_fVelocityX, base.NewData.Raw.m_sData.m_fVelocityY, base.NewData.Raw.m_sData.m_fVelocityZ) * 3.6;

		/// <summary>
		/// The data has one entry per wheel of the bike, so index 0 fills both front entries and
		/// index 1 both rear entries for suspension velocity and rumble. A wheel counts as rumbling
		/// (1) when its material code is 5, 6 or 7 and otherwise gives 0. The local velocity
		/// vector's Z, X and Y components are passed in that order to LocalVelocity.
		/// </summary>
		protected override FeedbackData GD_FeedbackData()
		{
			Vector3 localVelocity = GetLocalVelocity(base.NewData);
			FeedbackData result = new FeedbackData
			{
				DefaultMaxSpeed = 80,
				FrontLeftSuspensionVelocity = base.NewData.Raw.m_sData.m_afSuspVelocity[0],
				FrontRightSuspensionVelocity = base.NewData.Raw.m_sData.m_afSuspVelocity[0],
				RearLeftSuspensionVelocity = base.NewData.Raw.m_sData.m_afSuspVelocity[1],
				RearRightSuspensionVelocity = base.NewData.Raw.m_sData.m_afSuspVelocity[1],
				FrontLeftWheelRumble = base.NewData.Raw.m_sData.m_aiWheelMaterial[0].In(5,6,7) ? 1 : 0,
				FrontRightWheelRumble = base.NewData.Raw.m_sData.m_aiWheelMaterial[0].In(5, 6, 7) ? 1 : 0,
				RearLeftWheelRumble = base.NewData.Raw.m_sData.m_aiWheelMaterial[1].In(5, 6, 7) ? 1 : 0,
				RearRightWheelRumble = base.NewData.Raw.m_sData.m_aiWheelMaterial[1].In(5, 6, 7) ? 1 : 0,
				LocalVelocity = new GameReaderCommon.Feedback.LocalVelocity(localVelocity.Z, localVelocity.X, localVelocity.Y)
			};
			return result;
		}
		/// <summary>
		/// Velocity comes from the passed sample, while the angles come from the GD_Orientation
		/// methods, converted from degrees to radians. Pitch is negated again here, cancelling the
		/// negation in GD_OrientationPitch, so the raw m_fPitch sign is used; roll keeps
		/// GD_OrientationRoll's negation.
		/// </summary>
		private Vector3 GetLocalVelocity(StatusData<SProxyData_t> data)
		{
			Vector3 velocity = new(data.Raw.m_sData.m_fVelocityX, data.Raw.m_sData.m_fVelocityY, data.Raw.m_sData.m_fVelocityZ);
			float yawRadians = (float)GeometryUtilities.DegreeToRadian(GD_OrientationYaw());
			float pitchRadians = (float)GeometryUtilities.DegreeToRadian(-GD_OrientationPitch());
			float rollRadians = (float)GeometryUtilities.DegreeToRadian(GD_OrientationRoll());

			Vector3 localVelocity = WorldToLocalVelocity(velocity, yawRadians, pitchRadians, rollRadians);
			return localVelocity;
		}
		/// <summary>
		/// System.Numerics multiplies row vectors, so rotZ * rotX * rotY applies roll, then pitch,
		/// then yaw, turning local into world axes. For a pure rotation the transpose is the
		/// inverse, so transforming by it maps the world velocity into the bike's local axes.
		/// </summary>
		private static Vector3 WorldToLocalVelocity(Vector3 worldVelocity, float yaw, float pitch, float roll)
		{
			Matrix4x4 rotY = Matrix4x4.CreateRotationY(yaw);
			Matrix4x4 rotX = Matrix4x4.CreateRotationX(pitch);
			Matrix4x4 rotZ = Matrix4x4.CreateRotationZ(roll);
			Matrix4x4 rotationMatrix = Matrix4x4.Transpose(rotZ * rotX * rotY);
			Vector3 localVelocity = Vector3.Transform(worldVelocity, rotationMatrix);
			return localVelocity;
		}
	}
}
