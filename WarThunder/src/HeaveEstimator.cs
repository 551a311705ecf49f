using System;

namespace WarThunder
{
	/// <summary>
	/// Estimates vertical heave acceleration from barometric altitude (meters) + aircraft orientation (pitch/roll).
	///
	/// Inputs:
	///   altitudeMeters        - barometric 
	///   pitchDegrees, rollDegrees - in degrees (pitch up/down, roll left/right)
	///
	/// Outputs:
	///   HeaveMs2      - centered (≈0 at rest)
	///   HeaveCueMs2   - cue-style (gravity projected through the attitude)
	/// </summary>
	public sealed class HeaveEstimator
	{
		private bool _initialized;
		private DateTime _lastTimeUtc;

		private double _altFiltered;
		private double _vzFiltered;
		private double _prevVzFiltered;
		private double _azFiltered;

		private readonly double _altTau;
		private readonly double _vzTau;
		private readonly double _azTau;

		private const double G = 9.80665;

		/// <summary>
		/// Centered heave acceleration (m/s^2): positive up, 0 at rest.
		/// </summary>
		public double HeaveMs2 { get; private set; }

		/// <summary>
		/// Cue-style heave acceleration (m/s^2), including the attitude-projected gravity term.
		/// </summary>
		public double HeaveCueMs2 { get; private set; }

		public HeaveEstimator(
			double altitudeFilterTimeConstantSec = 0.25,
			double verticalSpeedFilterTimeConstantSec = 0.20,
			double verticalAccelFilterTimeConstantSec = 0.15)
		{
			_altTau = altitudeFilterTimeConstantSec;
			_vzTau = verticalSpeedFilterTimeConstantSec;
			_azTau = verticalAccelFilterTimeConstantSec;

			Reset();
		}

		public void Reset()
		{
			_initialized = false;
			_lastTimeUtc = default(DateTime);

			_altFiltered = 0.0;
			_vzFiltered = 0.0;
			_prevVzFiltered = 0.0;
			_azFiltered = 0.0;

			HeaveMs2 = 0.0;
			HeaveCueMs2 = 0.0;
		}

		/// <summary>
		/// Update heave estimate.
		/// </summary>
		/// <param name="altitudeMeters">Barometric altitude in meters.</param>
		/// <param name="pitchDegrees">Pitch in degrees.</param>
		/// <param name="rollDegrees">Roll in degrees.</param>
		public void Update(double altitudeMeters, double pitchDegrees, double rollDegrees)
		{
			DateTime now = DateTime.UtcNow;

			// The first sample only seeds the altitude. Differentiating against zero state would
			// produce a huge spike.
			if (!_initialized)
			{
				_initialized = true;
				_lastTimeUtc = now;

				// bootstrap
				_altFiltered = altitudeMeters;
				return;
			}

			double dt = (now - _lastTimeUtc).TotalSeconds;
			_lastTimeUtc = now;
			// dt is clamped to 2–100 ms. A long gap therefore cannot shrink the derivative toward
			// 0, and a near-zero gap cannot blow it up.
			dt = Clamp(dt, 0.002, 0.100);

			// 1) Filter altitude (reduces jolt noise)
			double prevAlt = _altFiltered;
			// Altitude is differentiated twice. Each derivative amplifies noise, so each stage is
			// low-passed before the next.
			_altFiltered = LowPass(_altFiltered, altitudeMeters, dt, _altTau);

			// 2) Vertical speed
			double vzRaw = (_altFiltered - prevAlt) / dt;

			// 3) Filter vz, then differentiate filtered vz to get az
			_prevVzFiltered = _vzFiltered;
			_vzFiltered = LowPass(_vzFiltered, vzRaw, dt, _vzTau);

			double azRaw = (_vzFiltered - _prevVzFiltered) / dt;

			// 4) Filter az to reduce derivative peaks
			_azFiltered = LowPass(_azFiltered, azRaw, dt, _azTau);

			// 5) Orientation -> heave projection
			// Convert degrees to rad
			double pitchRad = DegToRad(pitchDegrees);
			double rollRad = DegToRad(rollDegrees);

			double cosPitch = Math.Cos(pitchRad);
			double cosRoll = Math.Cos(rollRad);

			// "Centered" heave: the vertical component projected onto the aircraft axis.
			double heaveRaw = _azFiltered * cosPitch * cosRoll;
			HeaveMs2 = heaveRaw;

			// Cue-style: vertical acceleration minus gravity, projected, with gravity added back.
			HeaveCueMs2 = (_azFiltered - G) * cosPitch * cosRoll + G;

			// Clamp to something sane for FFB
			HeaveMs2 = Clamp(HeaveMs2, -40.0, 40.0);
			// Clamping happens after both values are computed, so the limits never feed back into
			// the filter state.
			HeaveCueMs2 = Clamp(HeaveCueMs2, -40.0, 40.0);
		}

		private static double DegToRad(double deg)
		{
			return deg * (Math.PI / 180.0);
		}

		/// <summary>
		/// A first-order filter with alpha = dt/(tau+dt). For dt = 0.016 and tau = 0.25, alpha ≈
		/// 0.060, so about 6% of the gap is closed per step. A tau of 0 or less passes the target
		/// straight through.
		/// </summary>
		private static double LowPass(double current, double target, double dt, double tau)
		{
			if (tau <= 0.0) return target;

			// exponential-ish low-pass
			double alpha = dt / (tau + dt);
			return current + (target - current) * alpha;
		}

		private static double Clamp(double v, double min, double max)
		{
			if (v < min) return min;
			if (v > max) return max;
			return v;
		}
	}
}
