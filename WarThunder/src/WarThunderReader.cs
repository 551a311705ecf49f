/*
 * Adapts the game's local telemetry to the GameReaderCommon reader. A background loop keeps
 * fetching state and indicators into shared fields. GetNewRawData packages the latest pair into a
 * WTData, and the GD_ overrides read values out of NewData.Raw. PreParseData feeds the current
 * sample to the two estimators, whose outputs back the sway, surge and heave accelerations.
 * SeemsNotRunning counts consecutive fetch failures and drives both the polling back-off and the
 * running and in-race checks. The heave estimator is dropped after five seconds of unchanged
 * readings or when the game seems not running, and rebuilt on the next parse.
 */
using System;
using System.Timers;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace WarThunder
{
	public class WarThunderReader : SimpleGameManagerBase<WTData, IDisposable>
	{
		private bool exit = false;
		public bool SeemsRunning { get; private set; } = false;
		/// <summary>
		/// Starts at 10 so the reader reports not running until the first successful fetch sets it
		/// to 0.
		/// </summary>
		public int SeemsNotRunning { get; private set; } = 10;

		private DateTime lasttry = DateTime.UtcNow;
		private State lastState;
		private Indicators lastIndicators;
		public Task PollThread { get; }

		private HeaveEstimator _heave = new HeaveEstimator(0.25, 0.20, 0.15);
		private double heave = 0;

		private ForwardSpeedYawAccelEstimator _accelerationEstimator = new ForwardSpeedYawAccelEstimator(0.2, 0.1, 0.15, 0.15);
		
		private DateTime lastActivity = DateTime.UtcNow;
		
		public WarThunderReader()
		{
			// The Task runs the polling loop until Exit; PollTimer_Elapsed is called directly, not
			// by a timer, and ignores its arguments.
			PollThread = new Task(() =>
			{
				PollTimer_Elapsed(null, null);
			});

			PollThread.Start();
		}

		protected override int GD_MaxGears()
		{
			return 0;
		}

		protected override FeedbackData GD_FeedbackData()
		{
			return new FeedbackData()
			{
				DefaultMaxSpeed = 150.0d
			};
		}
		
		protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
		{
			return new FeedbackCapabilities
			{
				RPM = true,
				Speed = true,

				LocalVelocity = false,

				Pitch = true,
				Roll = true,
				Yaw = true,

				Heave = true,
				Sway = true,
				Surge = true,

				MotionNotes = "War Thunder telemetry does not provide accurate motion data. Effects are limited to planes and data might be missing for some of them."
			};
		}

		[NotAvailable]
		protected override double? GD_AccelerationSway()
		{
			return _accelerationEstimator.SwayMs2;
		}

		[NotAvailable]
		protected override double? GD_AccelerationHeave()
		{
			return _heave.HeaveCueMs2;
		}

		[NotAvailable]
		protected override double? GD_AccelerationSurge()
		{
			// Surge is reported with the estimator's sign flipped.
			return -_accelerationEstimator.SurgeMs2;
		}

		protected override double GD_OrientationPitch()
		{
			return -NewData.Raw.Indicators.aviahorizon_pitch;
		}

		[NotAvailable]
		protected override double GD_OrientationRoll()
		{
			return -NewData.Raw.Indicators.aviahorizon_roll;
		}

		
		[NotAvailable]
		protected override double GD_OrientationYaw()
		{
			// A zero compass reading counts as missing and falls back to compass1.
			if (NewData.Raw.Indicators.compass != 0.0d)
				return NewData.Raw.Indicators.compass;

			if (NewData.Raw.Indicators.compass1 != 0.0d)
				return NewData.Raw.Indicators.compass1;

			return 0.0d;
		}

		[NotAvailable]
		protected override bool IsGameInMenus()
		{
			return false;
		}

		private void PollTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			while (!exit)
			{
				System.Threading.Thread.Sleep(2);

				try
				{
					// After more than five consecutive failures, fetches are retried at most every
					// five seconds instead of on every 2 ms pass.
					if (SeemsNotRunning > 5)
						if (DateTime.UtcNow - lasttry < TimeSpan.FromSeconds(5.0))
							continue;

					lasttry = DateTime.UtcNow;
					lastState = WarThunderInfoHelper.GetState();
					// If this throws, lastState already holds the new reading while lastIndicators
					// keeps the previous one.
					lastIndicators = WarThunderInfoHelper.GetIndicators();
					
					lasttry = DateTime.UtcNow;
					SeemsNotRunning = 0;
				}
				catch (Exception)
				{
					// We usually get timeouts.
					SeemsNotRunning++;
				}
			}
		}
		
		protected override double GD_OilPressure()
		{
			return NewData.Raw.Indicators.oil_pressure;
		}

		protected override double GD_OilTemperature()
		{
			return NewData.Raw.Indicators.oil_temperature;
		}

		protected override double GD_Throttle()
		{
			return NewData.Raw.Indicators.throttle * 100.0;
		}

		protected override double GD_Rpms()
		{
			return Math.Max(NewData.Raw.State.RPM1, NewData.Raw.State.RPM2);
		}

		protected override double GD_MaxRpm()
		{
			return 0.0;
		}

		protected override string GD_CarModel()
		{
			return NewData.Raw.Indicators.type;
		}

		public override void Exit()
		{
			exit = true;
		}

		public override WTData GetDataSample()
		{
			return new WTData
			{
				State = new State(),
				Indicators = new Indicators()
			};
		}

		public override bool IsGameInRace()
		{
			// True while fewer than five fetches in a row have failed.
			return SeemsNotRunning < 5;
		}

		protected override WTData GetNewRawData()
		{
			WTData result = null;

			try
			{
				var state = WarThunderInfoHelper.GetState();

				result = new WTData { State = lastState, Indicators = lastIndicators };

				// Example: 1000 gives 304.8 m. If no indicators were fetched yet this throws, and
				// the sample is returned with AltitudeMeter left at 0.
				result.AltitudeMeter = (Double)(result.Indicators.altitude_10k * 0.3048);
			}
			catch (Exception)
			{
			}

			return result;
		}

		protected override bool IsGamePaused()
		{
			// The activity check below never changes the result; it only decides when to drop the
			// heave estimator.
			var rv = NewData.Raw == null || !NewData.Raw.State.Valid;
			if (!rv)
			{
				if (OldData != null)
				{
					// If these eight readings stay identical for more than five seconds, the heave
					// estimator is dropped so its filters restart on the next sample.
					if (OldData.Raw.Indicators.oil_pressure == NewData.Raw.Indicators.oil_pressure &&
						OldData.Raw.Indicators.oil_temperature == NewData.Raw.Indicators.oil_temperature &&
						OldData.Raw.Indicators.manifold_pressure == NewData.Raw.Indicators.manifold_pressure &&
						OldData.Raw.Indicators.rpm == NewData.Raw.Indicators.rpm &&
						OldData.Raw.Indicators.head_temperature == NewData.Raw.Indicators.head_temperature &&
						OldData.Raw.Indicators.altitude_hour == NewData.Raw.Indicators.altitude_hour &&
						OldData.Raw.Indicators.aviahorizon_roll == NewData.Raw.Indicators.aviahorizon_roll &&
						OldData.Raw.Indicators.aviahorizon_pitch == NewData.Raw.Indicators.aviahorizon_pitch)
					{
						if (DateTime.UtcNow - lastActivity > TimeSpan.FromSeconds(5.0))
							_heave = null;
					}
					else
						lastActivity = DateTime.UtcNow;
				}
			}

			return rv;
		}

		protected override bool IsGameRunning()
		{
			bool rv = SeemsNotRunning < 5;
			if (!rv)
				_heave = null;
			return rv;
		}

		protected override void PreParseData()
		{
			var yawDeg = GD_OrientationYaw();

			// A dropped estimator is rebuilt here; its first Update only seeds altitude, so heave
			// reads 0 for that sample.
			_heave = _heave ?? new HeaveEstimator(0.25, 0.20, 0.15);
			_heave.Update(NewData.Raw.AltitudeMeter,
				NewData.Raw.Indicators.aviahorizon_pitch,
				NewData.Raw.Indicators.aviahorizon_roll);

			_accelerationEstimator = _accelerationEstimator ?? new ForwardSpeedYawAccelEstimator(0.2, 0.1, 0.15, 0.15);
			_accelerationEstimator.Update(NewData.Raw.Indicators.speed_01, yawDeg);
		}

		protected override double GD_SpeedKmh()
		{
			return NewData.Raw.State.TAS;
		}
	}
}
