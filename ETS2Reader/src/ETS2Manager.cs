/*
 * Adapts shared-memory telemetry from an Ets2SdkTelemetry reader to the GameManagerBase contract.
 * Most GD_ overrides read one field from NewData.Raw and scale or convert it, and the rest return
 * fixed placeholders. The reader is created in the constructor. GetNewRawData hands the base class
 * its latest sample, IsGameRunning watches that sample's time field, and Exit stops the reader.
 * GD_FeedbackData compares the current and previous samples to derive suspension velocity and
 * wheel values. GetDataSample reads shared memory directly instead of going through the reader.
 */
using System;

using GameReaderCommon;
using Ets2SdkClient;
using GameReaderCommon.Feedback;
using Debug = System.Diagnostics.Debug;

namespace ETS2Reader
{
	[GamePakInstallManager("_Addons\\GamePlugins\\EuroTruckSimulator2\\install.pak")]
	public class ETS2Manager: GameManagerBase<Ets2Telemetry, Ets2SdkTelemetry>
	{
		Random rand = new Random();

		public ETS2Manager()
		{
			// That gets telemetry data at 5 fps
			this.datareader = new Ets2SdkTelemetry(5);
		}

		#region Basic info

		/// <summary>
		/// The rotation value is multiplied by 360, so 0.25 becomes 90 and -0.1 becomes -36; pitch
		/// keeps the sign of the Y field.
		/// </summary>
		protected override double GD_OrientationPitch()
		{
			return NewData.Raw.Physics.RotationY * 360.0f;
		}

		/// <summary>
		/// Roll comes from the Z rotation with the sign flipped, so 0.25 becomes -90.
		/// </summary>
		protected override double GD_OrientationRoll()
		{
			return -NewData.Raw.Physics.RotationZ * 360.0f;
		}

		/// <summary>
		/// Yaw comes from the X rotation, negated after the same scaling by 360.
		/// </summary>
		protected override double GD_OrientationYaw()
		{
			return -NewData.Raw.Physics.RotationX * 360.0f;
		}

		/// <summary>
		/// Each acceleration axis is passed through unscaled from its physics field: X for sway, Y
		/// for heave and Z for surge.
		/// </summary>
		[NotAvailable]
		protected override double? GD_AccelerationSway()
		{
			return NewData.Raw.Physics.AccelerationX;
		}

		[NotAvailable]
		protected override double? GD_AccelerationHeave()
		{
			return NewData.Raw.Physics.AccelerationY;
		}

		[NotAvailable]
		protected override double? GD_AccelerationSurge()
		{
			return NewData.Raw.Physics.AccelerationZ;
		}

		/// <summary>
		/// Flags describing the channels offered for feedback; SuspensionVelocity and WheelsRPS
		/// correspond to the arrays that GD_FeedbackData fills.
		/// </summary>
		protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
		{
			return new FeedbackCapabilities()
			{
				Brake = true,
				Gear = true,
				YawPitchRoll = true,
				RPM = true,
				SuspensionVelocity = true,
				WheelsRPS = true,
				WheelsSpeed = false,
                Speed = true,
                WheelSlipUseSimpleBraking = true,
                Sway = true
            };
		}

		/// <summary>
		/// Builds feedback from the current and previous samples; when the guard fails, the result
		/// carries only a DefaultMaxSpeed of 50 and default arrays.
		/// </summary>
		protected override FeedbackData GD_FeedbackData()
		{
			// Feedback needs a running game, a speed above 1 km/h and a previous sample, since the
			// suspension step subtracts the old deflection.
			bool hasFeedback = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
			var ret = new FeedbackData() { DefaultMaxSpeed = 50};

			if (hasFeedback)
			{
				// Four passes index the per-wheel arrays at 0 to 3, so each array read here must
				// hold at least four entries.
				for (int i = 0; i < 4; ++i)
				{
					if (data.GameNewData.Raw?.TruckWheels?.SuspensionDeflection != null && data.NewData.PacketTime != data.OldData.PacketTime)
					{
						// The change in deflection is divided by the time between packets; a 0.02
						// change over 0.2 s gives 0.1 per second. If both samples share a packet
						// time, the value is left at its default.
						ret.SuspensionVelocity[i] = (data.GameNewData.Raw.TruckWheels.SuspensionDeflection[i] - data.GameOldData.Raw.TruckWheels.SuspensionDeflection[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
					}
				}

				// Wheel values are copied only when the new sample carries an RPS array.
				for (int i = 0; i < 4; ++i)
				{
					if (data.GameNewData.Raw?.TruckWheels?.RPS != null)
					{
						ret.WheelRPS[i] = data.GameNewData.Raw.TruckWheels.RPS[i];
						// Speed is RPS times 10, so an RPS of 2.5 gives 25.
						ret.WheelSpeed[i] = data.GameNewData.Raw.TruckWheels.RPS[i] * 10;
                    }
				}
            }

			return ret;
		}

		#endregion

		#region Data Properties
		/// <summary>
		/// The twelve inner, middle and outer zone readings each return their corner's value, which
		/// is 0 for every corner below; all zones read 0, and changing a corner method changes its
		/// three zones too.
		/// </summary>
		[NotAvailable]
		protected override double GD_TyreTemperatureFrontLeftInner()
		{
			return GD_TyreTemperatureFrontLeft();
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureFrontLeftMiddle()
		{
			return GD_TyreTemperatureFrontLeft();
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureFrontLeftOuter()
		{
			return GD_TyreTemperatureFrontLeft();
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureFrontRightInner()
		{
			return GD_TyreTemperatureFrontRight();
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureFrontRightMiddle()
		{
			return GD_TyreTemperatureFrontRight();
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureFrontRightOuter()
		{
			return GD_TyreTemperatureFrontRight();
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureRearLeftInner()
		{
			return GD_TyreTemperatureRearLeft();
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureRearLeftMiddle()
		{
			return GD_TyreTemperatureRearLeft();
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureRearLeftOuter()
		{
			return GD_TyreTemperatureRearLeft();
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureRearRightInner()
		{
			return GD_TyreTemperatureRearRight();
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureRearRightMiddle()
		{
			return GD_TyreTemperatureRearRight();
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureRearRightOuter()
		{
			return GD_TyreTemperatureRearRight();
		}

		#endregion

		#region External information

		/// <summary>
		/// Turns the dashboard gear number into a label: 0 gives "N", -1 gives "R", and any other
		/// value its digits, so 3 gives "3" and -2 gives "-2".
		/// </summary>
		public static string GetGear(int gear)
		{
			if (gear == 0)
				return "N"; // Neutral
			if (gear == -1)
				return "R"; // Reverse

			return "" + gear;
		}

		#endregion

		#region Game

		/// <summary>
		/// Stops the polling reader created in the constructor; nothing else is released here.
		/// </summary>
		public override void Exit()
		{
			datareader.Stop();
		}

		/// <summary>
		/// Reads shared memory into a new structure on every call rather than taking the reader's
		/// cached sample, then wraps it with a new Ets2SdkUnmanaged.
		/// </summary>
		public override Ets2Telemetry GetDataSample()
		{
			Ets2Telemetry newdata;

			#region Pick plugin version (two files)

			// The structure is held as object so it can be passed by ref; the helper may fill or
			// replace it, and the cast below throws if it ends up as another type.
			object rawdata = new Ets2TelemetryStructure();
			SharedMemoryHelper.FillSharedMemory(ref rawdata);

			newdata = new Ets2Telemetry((Ets2TelemetryStructure)rawdata, new Ets2SdkUnmanaged());

			#endregion

			return newdata;
		}

		/// <summary>
		/// Always true; no telemetry is checked here.
		/// </summary>
		public override bool IsGameInRace()
		{
			return true;
		}

		#region Telemetry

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

		[NotAvailable]
		protected override double GD_AirTemperature()
		{
			return 0;
		}

		[NotAvailable]
		protected override TimeSpan? GD_AllTimeBest()
		{
			return TimeSpan.Zero;
		}

		[NotAvailable]
		protected override TimeSpan GD_BestLapTime()
		{
			return TimeSpan.Zero;
		}

		/// <summary>
		/// Brake, clutch and throttle scale the game's input by 100, so 0.35 becomes 35.
		/// </summary>
		protected override double GD_Brake()
		{
            return NewData.Raw.Controls.GameBrake * 100.0;
        }

		[NotAvailable]
		protected override double GD_Handbrake()
		{
			return 0;
		}

		[NotAvailable]
		protected override double? GD_BrakeBias()
		{
			return null;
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
		/// Coordinates are returned in X, Y, Z order as a new array on each call.
		/// </summary>
		protected override double[] GD_CarCoordinates()
		{
			return new double[] { NewData.Raw.Physics.CoordinateX, NewData.Raw.Physics.CoordinateY, NewData.Raw.Physics.CoordinateZ };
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

		[NotAvailable]
		protected override string GD_CarModel()
		{
			return null;
		}

		protected override double GD_Clutch()
		{
            return NewData.Raw.Controls.GameClutch * 100.0;
        }

		[NotAvailable]
		protected override int GD_CompletedLaps()
		{
			return 0;
		}

		[NotAvailable]
		protected override TimeSpan GD_CurrentLapTime()
		{
			return TimeSpan.Zero;
		}

		/// <summary>
		/// Like GD_MaxGears, this returns a fixed 0 but carries no NotAvailable attribute.
		/// </summary>
		protected override int GD_CurrentSectorIndex()
		{
			return 0;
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

		protected override double GD_OilPressure()
		{
            return NewData.Raw.Drivetrain.OilPressure;
        }

		protected override double GD_OilTemperature()
		{
            return NewData.Raw.Drivetrain.OilTemperature;
        }

		protected override double GD_WaterTemperature()
		{
            return NewData.Raw.Drivetrain.WaterTemperature;
        }

		[NotAvailable]
		protected override double GD_EngineTorque()
		{
			return 0;
		}

		[NotAvailable]
		protected override int? GD_EngineMap()
		{
			return null;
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
		protected override int GD_Flag_Green()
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
		protected override int GD_Flag_Orange()
		{
			return 0;
		}

		protected override double GD_Fuel()
		{
            return NewData.Raw.Drivetrain.Fuel;
        }

		protected override double GD_Throttle()
		{
            return NewData.Raw.Controls.GameThrottle * 100.0;
        }

		/// <summary>
		/// Uses the dashboard gear field, formatted by GetGear.
		/// </summary>
		protected override string GD_Gear()
		{
            return GetGear(NewData.Raw.Drivetrain.GearDashboard);
        }

		protected override int GD_MaxGears()
		{
			return 0;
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
			return TimeSpan.Zero;
		}

		protected override double GD_MaxFuel()
		{
            return NewData.Raw.Drivetrain.FuelMax;
        }

		protected override double GD_MaxRpm()
		{
            return NewData.Raw.Drivetrain.EngineRpmMax;
        }

		[NotAvailable]
		protected override double GD_MaxTurbo()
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
			return 0;
		}

		[NotAvailable]
		protected override double GD_RoadTemperature()
		{
			return 0;
		}

		protected override double GD_Rpms()
		{
            return NewData.Raw.Drivetrain.EngineRpm;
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

		/// <summary>
		/// The absolute value makes reverse travel report positive speed, so -12 becomes 12.
		/// </summary>
		protected override double GD_SpeedKmh()
		{
            return Math.Abs(NewData.Raw.Physics.SpeedKmh);
        }

		/// <summary>
		/// Returns -1 rather than the 0 used by the other placeholders.
		/// </summary>
		[NotAvailable]
		protected override double GD_TrackPositionPercent()
		{
			return -1;
		}

		[NotAvailable]
		protected override double GD_TrackLength()
		{
			return 0;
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

		[NotAvailable]
		protected override int GD_TotalLaps()
		{
			return 0;
		}


        /// <summary>
        /// Each indicator flag maps to 1 when on and 0 when off.
        /// </summary>
        public override int GD_TurnIndicatorLeft() {
			return NewData.Raw.Lights.BlinkerLeftOn ? 1 : 0;
		}

		public override int GD_TurnIndicatorRight() {
			return NewData.Raw.Lights.BlinkerRightOn ? 1 : 0;
		}

		[NotAvailable]
		protected override string GD_TrackConfig()
		{
			return null;
		}

		[NotAvailable]
		protected override string GD_TrackName()
		{
			return null;
		}

		[NotAvailable]
		protected override double GD_Turbo()
		{
			return 0;
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureFrontLeft()
		{
			return 0;
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureFrontRight()
		{
			return 0;
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureRearLeft()
		{
			return 0;
		}

		[NotAvailable]
		protected override double GD_TyreTemperatureRearRight()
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

		#endregion

		/// <summary>
		/// Gives the base class the reader's most recent polled sample, unlike GetDataSample, which
		/// reads shared memory itself.
		/// </summary>
		protected override Ets2Telemetry GetNewRawData()
		{
			return datareader.Ets2Telemetry;
		}

		/// <summary>
		/// Time value last seen changing; IsGameRunning compares each sample's Time against it.
		/// </summary>
		private uint lastgameTime = 0;
		/// <summary>
		/// Moment lastgameTime last changed. It starts as DateTime's default, far in the past, so
		/// IsGameRunning returns false until the first change is seen.
		/// </summary>
		private DateTime lastgameTimeChange;

		protected override bool IsGamePaused()
		{
			return NewData.Raw.Paused;
		}

		protected override bool IsGameRunning()
		{
			// The data reader only re-reads the in-memory structure with a certain
			// fps we have defined in the ctor (5 fps). This implies that after 5 
			// seconds the game may no longer be running, but the datareader didn't update
			// the structure. This is irrelevant if the game is paused (paused test).
			// As such, we use the time field to see when it stops being refreshed
			// to simulate that a game isn't running.
			if (datareader.Ets2Telemetry != null
				&& datareader.Ets2Telemetry.Version.Ets2Major > 0
				&& datareader.Ets2Telemetry.PacketTime.AddSeconds(5) > DateTime.Now
				&& lastgameTime != this.datareader.Ets2Telemetry.Time)
			{
				// A qualifying change records the new time and restarts the five-second window.
				lastgameTime = this.datareader.Ets2Telemetry.Time;
				lastgameTimeChange = DateTime.Now;
			}

			// If Time last changed at second 10, this stays true until second 15 and turns false
			// after it, even while the reader keeps returning the same stale structure.
			return lastgameTimeChange.AddSeconds(5) > DateTime.Now;
		}

		protected override void PreParseData()
		{

		}
		#endregion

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

		/// <summary>
		/// Fixed false; no menu or map data is read.
		/// </summary>
		protected override bool IsGameInMenus()
		{
			return false;
		}

		protected override bool GD_MapAllowed()
		{
			return false;
		}
	}
}
