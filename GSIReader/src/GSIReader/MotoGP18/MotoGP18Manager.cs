/*
 * Maps the fields of each MotoGP18Packet onto the common telemetry getters of GameManagerBase.
 * GetNewRawData hands over the reader's LatestData, and each GD_ getter reads NewData.Raw, scales
 * it and sometimes changes its sign. A few values also need the previous frame: the best lap
 * compares against OldData, and the feedback suspension velocities divide the change since
 * GameOldData by the packet-time gap. Track position depends on the static TrackLengths table,
 * looked up by the packet's track name. Getters marked NotAvailableAttribute return fixed 0, null
 * or empty values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using TaltaZa.Extensions;

namespace GSIReader.MotoGP18
{
    public class MotoGP18Manager : GameManagerBase<MotoGP18Packet, MotoGP18Reader>, IUDPGame, IGameManager, ICarManager, IUDPForward

    {
		[NotAvailableAttribute]
		public override bool? GD_PushToPassActive()
        {
            return null;
        }
		[NotAvailableAttribute]
		protected override int GD_Flag_Green()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_Handbrake()
        {
            return 0;
        }
		protected override int GD_MaxGears()
        {
            return 0;
        }
		/// <summary>
		/// Lateral g is negated before it is reported, so 0.5 becomes -0.5; surge below does the
		/// same with longitudinal g.
		/// </summary>
		protected override double? GD_AccelerationSway()
        {
            return -NewData.Raw.LateralGforce;
        }
		[NotAvailableAttribute]
		protected override double? GD_AccelerationHeave()
        {
            return null;
        }
		protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.LongitudinalGforce;
        }
		[NotAvailableAttribute]
		public override int GD_TurnIndicatorLeft()
        {
            return 0;
        }
		[NotAvailableAttribute]
		public override int GD_TurnIndicatorRight()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_ERSMax()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int GD_Flag_Orange()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_ERSStored()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int? GD_EngineMap()
        {
            return null;
        }
        public MotoGP18Manager() : base() { }
        /// <summary>
        /// Each call builds a new MotoGP18Reader listening on the given port.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new MotoGP18Reader(port);
        }
        /// <summary>
        /// The null-conditional call lets Exit run even when no reader was ever created.
        /// </summary>
        public override void Exit()
        {
			this.datareader?.Dispose();
        }
	 
		public override MotoGP18Packet GetDataSample()
        {
			return new MotoGP18Packet();
        }

		/// <summary>
		/// The angle from SinCos2AngleRadian is in radians and is turned into degrees with its sign
		/// flipped, so 0.5 rad gives about -28.6 degrees.
		/// </summary>
		protected override double GD_OrientationYaw()
        {
			var R1 = this.NewData.Raw.R1();
			var R2 = this.NewData.Raw.R2();
			var rotationRadians = GeometryUtilities.SinCos2AngleRadian(R1, R2);		
			return -(double)(rotationRadians * 180 / Math.PI);
        }

		/// <summary>
		/// The two negations cancel, so pitch is R3 converted to degrees with its sign kept: 0.1
		/// rad gives about 5.73 degrees.
		/// </summary>
		protected override double GD_OrientationPitch()
        {
			var rotationYs = this.NewData.Raw.R3();
			return -(double)(-rotationYs * 180 / Math.PI);
        }

		/// <summary>
		/// RF is converted from radians to degrees and negated, so 0.1 gives about -5.73.
		/// </summary>
		[NotAvailableAttribute]
		protected override double GD_OrientationRoll()
        {
			return this.NewData.Raw.RF * -180 / Math.PI;
        }

		protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new GameReaderCommon.Feedback.FeedbackCapabilities
            {
                Brake = true,
                RPM = true,
                Speed = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                WheelsSlip = true,
                SuspensionVelocity = true,
                Sway = true, 
                Surge = true,
                Heave = true,
                Gear = true,
                LocalVelocity = false
            };
        }

		/// <summary>
		/// Speed is multiplied by 3.6, which treats it as metres per second, so 10 becomes 36 km/h.
		/// </summary>
		protected override double? GD_GroundSpeedKmH()
        {
			return this.NewData.Raw.Speed * 3.6;
        }

		/// <summary>
		/// On the first frame, or while the game is not running, only DefaultMaxSpeed is set and
		/// the suspension and slip values keep their defaults.
		/// </summary>
		protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {            
			var retval = new GameReaderCommon.Feedback.FeedbackData {
				DefaultMaxSpeed = 100,
			};
            if (data.GameRunning && data.GameOldData != null)
            {
				// dt is the gap in seconds between the two packets' arrival times. A zero gap
				// makes every velocity below 0, which avoids dividing by zero.
				double dt = (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
				// The packet has a single front and a single rear suspension position, so left and
				// right share one value. Travel from 0.10 to 0.12 over 0.02 s gives 1.0 per second
				// here, unsigned.
				retval.FrontLeftSuspensionVelocity = retval.FrontRightSuspensionVelocity = data.GameOldData != null && dt != 0 ? Math.Abs(data.GameNewData.Raw.SuspensionPositionF - data.GameOldData.Raw.SuspensionPositionF) / dt : 0;

				retval.RearLeftSuspensionVelocity = retval.RearRightSuspensionVelocity = data.GameOldData != null && dt != 0 ? Math.Abs(data.GameNewData.Raw.SuspensionPositionR - data.GameOldData.Raw.SuspensionPositionR) / dt : 0;
				// The Ms fields keep the sign of the change, so the travel from 0.12 back to 0.10
				// over 0.02 s gives -1.0, where the fields above give 1.0.
				retval.FrontLeftSuspensionVelocityMs = retval.FrontRightSuspensionVelocityMs = data.GameOldData != null && dt != 0 ? (data.GameNewData.Raw.SuspensionPositionF - data.GameOldData.Raw.SuspensionPositionF) / dt : 0;

				retval.RearLeftSuspensionVelocityMs = retval.RearRightSuspensionVelocityMs = data.GameOldData != null && dt != 0 ? (data.GameNewData.Raw.SuspensionPositionR - data.GameOldData.Raw.SuspensionPositionR) / dt : 0;
                retval.SuspensionVelocityMsMotionRatio = 0.01;

				// Slots 0 and 1 take the front slip and slots 2 and 3 the rear slip.
				retval.WheelSlip[0]=retval.WheelSlip[1]= data.GameNewData.Raw.WheelSlipF;
				retval.WheelSlip[2]=retval.WheelSlip[3]= data.GameNewData.Raw.WheelSlipR;

			}
			return retval;			
        }
		protected override double GD_MaxRpm()
        {
            return NewData.Raw.MaxRpm;
        }

		protected override double GD_Rpms()
        { 
            return NewData.Raw.RPM;
        }

		protected override double GD_SpeedKmh()
        {
			return this.NewData.Raw.Speed * 3.6;
        }

		/// <summary>
		/// Every frame counts as in a race, and the two checks below never report menus or a pause;
		/// only IsGameRunning depends on the reader.
		/// </summary>
		public override bool IsGameInRace()
        {
            return true;
        }

		protected override MotoGP18Packet GetNewRawData()
        {
			return this.datareader.LatestData;
        }

		protected override bool IsGameInMenus()
        {
			return false;
        }

		protected override bool IsGamePaused()
        {
			return false;
        }

		/// <summary>
		/// Running status comes straight from the reader's IsRunning flag.
		/// </summary>
		protected override bool IsGameRunning()
        {
			return this.datareader.IsRunning;
        }

		protected override void PreParseData()
        {

        }
		[NotAvailableAttribute]
		protected override int GD_ABSActive()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int GD_ABSLevel()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_AirTemperature()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }
		/// <summary>
		/// The best lap is kept from frame to frame through OldData.BestLapTime and is fed only by
		/// the packet's last-lap time.
		/// </summary>
		protected override TimeSpan GD_BestLapTime()
        {
			var laptime = TimeSpan.FromSeconds(this.NewData.Raw.LastLapTime);
			// The first positive last-lap time, seen while the previous frame had none, becomes
			// the best. A missing OldData counts as zero.
			if(laptime>TimeSpan.Zero && (OldData?.LastLapTime ?? TimeSpan.Zero) == TimeSpan.Zero)
			//"start" of the race
            return laptime;

			// A faster last lap replaces the best: with a best of 100 s and a last lap of 98 s the
			// result is 98 s. Otherwise the old best is kept, and it stays zero if the first-lap
			// case above was not hit.
			if (laptime < (OldData?.BestLapTime ?? TimeSpan.Zero))
				return laptime;
			return OldData?.BestLapTime ?? TimeSpan.Zero;
        }
		protected override double GD_Brake()
        {
            // The harder of the two brakes is shown in percent, so front 0.3 and rear 0.6 give 60.
            return Math.Max(this.NewData.Raw.BrakeF, this.NewData.Raw.BrakeR) * 100;
        }
		[NotAvailableAttribute]
		protected override double? GD_BrakeBias()
        {
            return 0;
        }
		/// <summary>
		/// The packet has one front and one rear brake temperature, so both left and right getters
		/// of an axle return the same value.
		/// </summary>
		protected override double GD_BrakeTemperatureFrontLeft()
        {
            return this.NewData.Raw.BrakeTempF;
        }
		protected override double GD_BrakeTemperatureFrontRight()
        {
            return this.NewData.Raw.BrakeTempF;
        }
		protected override double GD_BrakeTemperatureRearLeft()
        {
            return this.NewData.Raw.BrakeTempR;
        }
		protected override double GD_BrakeTemperatureRearRight()
        {
            return this.NewData.Raw.BrakeTempR;
        }
		protected override double[] GD_CarCoordinates()
        {
			// The Z and Y coordinates are swapped, giving the order X, Z, Y.
			return new double[] { this.NewData.Raw.CoordinatesX, this.NewData.Raw.CoordinatesZ, this.NewData.Raw.CoordinatesY };
        }
		[NotAvailableAttribute]
		protected override double GD_CarDamage1()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_CarDamage2()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_CarDamage3()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_CarDamage4()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_CarDamage5()
        {
            return 0;
        }
		protected override string GD_CarModel()
        {
            return this.NewData.Raw.Model;
        }
		/// <summary>
		/// Clutch is scaled from a fraction to percent, so 0.4 becomes 40; throttle below does the
		/// same.
		/// </summary>
		protected override double GD_Clutch()
        {
			return this.NewData.Raw.Clutch * 100;
        }
		protected override int GD_CompletedLaps()
        {
            // 255, the byte maximum, is treated as no lap count and reported as 0.
            if (data.NewData.CompletedLaps != byte.MaxValue)
                return (data.NewData.CompletedLaps);
            return 0;
        }
		protected override TimeSpan GD_CurrentLapTime()
        {
			return TimeSpan.FromSeconds(this.NewData.Raw.LapTime);
        }
		protected override int GD_CurrentSectorIndex()
        {
            // Each sector with a positive time adds one to a base of 1. With only S1 set the index
            // is 2, with none set it is 1, and with all three set it is 4.
            return
                (this.NewData.Raw.S1 > 0 ? 1 : 0) +
                (this.NewData.Raw.S2 > 0 ? 1 : 0) +
                (this.NewData.Raw.S3 > 0 ? 1 : 0) + 1;
        }
		[NotAvailableAttribute]
		protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }
		[NotAvailableAttribute]
		protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }
		[NotAvailableAttribute]
		protected override int GD_DRSAvailable()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int GD_DRSEnabled()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_EngineTorque()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int GD_Flag_Black()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int GD_Flag_Blue()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int GD_Flag_Checkered()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int GD_Flag_White()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int GD_Flag_Yellow()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_Fuel()
        {
            return 0;
        }
		protected override string GD_Gear()
        {
			// The raw gear number is shown as it is; 0 and negative values get no letter, so 0
			// shows as "0".
			return this.NewData.Raw.gear.ToString();
        }
		[NotAvailableAttribute]
		protected override int GD_IsInPit()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int GD_IsInPitLane()
        {
            return 0;
        }
		protected override TimeSpan GD_LastLapTime()
        {
			return TimeSpan.FromSeconds(this.NewData.Raw.LastLapTime);
        }
		[NotAvailableAttribute]
		protected override double GD_MaxFuel()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_MaxTurbo()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_OilPressure()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_OilTemperature()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int GD_PitLimiterOn()
        {
            return 0;
        }
		protected override int GD_Position()
        {
			return this.NewData.Raw.Position;
        }
		[NotAvailableAttribute]
		protected override double GD_RoadTemperature()
        {
            return 0;
        }
		protected override TimeSpan? GD_Sector2Time()
        {
            // Only a positive sector time is reported. Zero or a negative value gives null, and
            // GD_Sector1Time below follows the same rule.
            if (NewData.Raw.S2 > 0)
                return TimeSpan.FromSeconds(NewData.Raw.S2);

            return null;
        }
		protected override TimeSpan? GD_Sector1Time()
        {
            if (NewData.Raw.S1 > 0)
                return TimeSpan.FromSeconds(NewData.Raw.S1);
			return null;
        }
		[NotAvailableAttribute]
		protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }
		[NotAvailableAttribute]
		protected override string GD_SessionTypeName()
        {
            return "";
        }
		[NotAvailableAttribute]
		protected override int GD_TCActive()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override int GD_TCLevel()
        {
            return 0;
        }
		protected override double GD_Throttle()
        {
			return this.NewData.Raw.Throttle * 100;
        }
		[NotAvailableAttribute]
		protected override int GD_TotalLaps()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override string GD_TrackConfig()
        {
            return null;
        }
		/// <summary>
		/// Lengths are keyed by the exact track name the packet sends, compared case-sensitively,
		/// so "redbullring" must stay lowercase to match. Values must use the same unit as
		/// LapDistance, since track position divides one by the other.
		/// </summary>
		public static Dictionary<String, int> TrackLengths = new Dictionary<String, int>()
        {
            { "Losail", 5380 },
            { "Argentina", 4806 },
            { "Texas", 5516 },
            { "Jerez", 4428 },
            { "LeMans", 4185 },
            { "Mugello", 5245 },
            { "Catalunya", 4655 },
            { "Assen", 4555 },
            { "Sachsenring", 3671 },
            { "Brno", 5403 },
            { "redbullring", 4318 },
            { "Silverstone", 5891 },
            { "Misano", 4226 },
            { "Aragon", 5078 },
            { "Chang", 4554 },
            { "Motegi", 4801 },
            { "Phillipisland", 4445 },
            { "Sepang", 5543 },
            { "Valencia", 4005 }
        };
		protected override double GD_TrackLength()
        {
			// A track name that is not in the table gives a length of 0.
			return TrackLengths.GetValueOrDefault(this.GD_TrackName(), 0);
        }
		protected override string GD_TrackName()
        {
            return NewData.Raw.Track;
        }
		protected override double GD_TrackPositionPercent()
        {
            // The result is a fraction, not a percentage: a lap distance of 2690 on the 5380 track
            // gives 0.5. An unknown track gives -1.
            var trackLength = GD_TrackLength();
            if (trackLength > 0)
            {
                return NewData.Raw.LapDistance / trackLength;
            }
            return -1;
        }
		[NotAvailableAttribute]
		protected override double GD_Turbo()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyrePressureFrontLeft()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyrePressureFrontRight()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyrePressureRearLeft()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyrePressureRearRight()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureFrontLeft()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureFrontRight()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureFrontRightInner()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureRearLeft()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureRearLeftInner()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureRearRight()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureRearRightInner()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreTemperatureRearRightOuter()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreWearFrontLeft()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreWearFrontRight()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreWearRearLeft()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_TyreWearRearRight()
        {
            return 0;
        }
		[NotAvailableAttribute]
		protected override double GD_WaterTemperature()
        {
            return 0;
        }
    }
}
