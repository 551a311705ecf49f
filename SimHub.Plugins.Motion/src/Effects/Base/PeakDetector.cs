/*
 * Tracks a peak of a signal clamped to 0..1. A higher value is latched and held for HoldTime
 * seconds, then the peak decays exponentially but never drops below the current input.
 */
using System;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Base
{
	public class PeakDetector
	{
		public double DecayRatePerSecond { get; set; } = 3.0;

		public double Peak { get; private set; }

		public double HoldTime { get; set; }

		private double _holdTimer = 0;

		public void Update(double value, double deltaTimeSeconds)
		{
			value = value.Clamp(0.0, 1.0);

			if (value > Peak)
			{
				Peak = value;
				_holdTimer = HoldTime;
			}
			else
			{
				if (_holdTimer > 0.0)
				{
					_holdTimer -= deltaTimeSeconds;
					if (_holdTimer < 0.0)
						_holdTimer = 0.0;
				}
				else
				{
					// Exponential decay
					var decay = DecayRatePerSecond * deltaTimeSeconds;
					// With the default rate 3.0 and a 0.1 s step, each call multiplies the peak by
					// exp(-0.3), about 0.74.
					Peak = Math.Max(value, Peak * Math.Exp(-decay));
				}
			}
		}

		public void Reset() => Peak = 0.0;
	}
}
