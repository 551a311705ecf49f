/*
 * Blends surge, sway and heave acceleration and pitch toward their 500 ms moving averages in
 * certain driving situations. These are a recent speed-limiter hit, running near the pit limiter
 * speed, driving slowly, and a flight on the ground. In each case those channels stop following
 * quick changes. Dampen is called with a snapshot that it changes in place and returns. The
 * averages keep their samples between calls and are cleared whenever all three dampening options
 * are off. The first matching condition sets a multiplier from 0 to 1, which weights the average
 * against the live value.
 */
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Effects.Filters;
using SimHub.Plugins.Motion.Models;
using System;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Core
{
	internal class LowSpeedDampener
	{
		MotionTimeMovingAverage SurgeTimeMovingAverage = new MotionTimeMovingAverage();
		MotionTimeMovingAverage SwayTimeMovingAverage = new MotionTimeMovingAverage();
		MotionTimeMovingAverage HeaveTimeMovingAverage = new MotionTimeMovingAverage();
		MotionTimeMovingAverage PitchTimeMovingAverage = new MotionTimeMovingAverage();
		AccelerationSmoothing AccelerationSmoothing = new AccelerationSmoothing(0);
		private MotionTimeMovingAverage SurgeLimiterAverage = new MotionTimeMovingAverage() { MaxTimeMs = 300 };

		/// <summary>
		/// Time in ms of the last frame that reported SpeedLimiterHit. It starts at 0.
		/// </summary>
		private double lastLimiterHit = 0;

		public MotionInputDataSnapshot Dampen(MotionInputDataSnapshot motionData, ProfileSettings profileSettings)
		{
			// Used below as the ground speed at or under which low-speed dampening applies.
			var maxAcceleration = profileSettings.LowSpeedAccelerationsDampeningSpeed;

			//Immediate
			double smoothnessFactorReverse = AccelerationSmoothing.Sigmoid(0.5);
			float smoothAcceleration = (float)AccelerationSmoothing.SmoothAcceleration((float)(1.0 - smoothnessFactorReverse), motionData.AccelerationSurge);
			SurgeLimiterAverage.Enqueue(motionData.TimeData.TimeMs, smoothAcceleration);

			if (profileSettings.LowSpeedAccelerationsDampening || profileSettings.PitSpeedLimiterDampening || profileSettings.FlightOnGroundDampening)
			{
				var maxAverageTimeMs = 500;

				// The window is set again on every call, so all four averages always span the same
				// 500 ms.
				SurgeTimeMovingAverage.MaxTimeMs = maxAverageTimeMs;
				SwayTimeMovingAverage.MaxTimeMs = maxAverageTimeMs;
				HeaveTimeMovingAverage.MaxTimeMs = maxAverageTimeMs;
				PitchTimeMovingAverage.MaxTimeMs = maxAverageTimeMs;

				SurgeTimeMovingAverage.Enqueue(motionData.TimeData.TimeMs, motionData.AccelerationSurge);
				SwayTimeMovingAverage.Enqueue(motionData.TimeData.TimeMs, motionData.AccelerationSway);
				HeaveTimeMovingAverage.Enqueue(motionData.TimeData.TimeMs, motionData.AccelerationHeave);
				PitchTimeMovingAverage.Enqueue(motionData.TimeData.TimeMs, motionData.OrientationPitchDegrees);

				double? multiplier = null;

				var requiredSpeedError = 5;

				SurgeLimiterAverage.Enqueue(motionData.TimeData.TimeMs, motionData.AccelerationSurge);

				if (motionData.SpeedLimiterHit) { lastLimiterHit = motionData.TimeData.TimeMs; }
				// Full dampening holds for 500 ms after the last limiter hit. A hit at 10000 ms
				// still gives a multiplier of 1 at 10400 ms.
				if (profileSettings.PitSpeedLimiterDampening && (motionData.TimeData.TimeMs - lastLimiterHit) < 500)
				{
					multiplier = 1;
				}
				else if (profileSettings.PitSpeedLimiterDampening && (motionData.PitLimiterOn && motionData.PitLimiterSpeed > 0 && Math.Abs(motionData.GroundSpeed - motionData.PitLimiterSpeed) < requiredSpeedError))
				{
					var difference = Math.Abs(motionData.GroundSpeed - motionData.PitLimiterSpeed);
					// The closer the speed is to the limiter speed, the stronger the dampening, up
					// to 1. With Offset returning the clamped 0..1 position, a gap of 2.5 gives
					// 0.75 and a gap near 5 gives about 0.5.
					multiplier = 1 - (0.5 * MathExtensions.Offset(0, requiredSpeedError, difference, true));
				}
				else if ((profileSettings.LowSpeedAccelerationsDampening && motionData.GroundSpeed <= maxAcceleration))
				{
					// The strength falls from full at speed 5 or below to none at the threshold
					// speed.
					multiplier = 1 - MathExtensions.Offset(5, maxAcceleration, motionData.GroundSpeed, true);
				}
				else if (profileSettings.FlightOnGroundDampening && motionData.FlightIsOnGround)
				{
					multiplier = 1;
				}

				// With no matching condition the snapshot passes through unchanged, while the
				// averages still collect samples.
				if (multiplier != null)
				{
					// Weighted blend of average and live value. For example, an average of 2, a
					// live value of 6 and a multiplier of 0.75 give 3.
					motionData.AccelerationSurge = (float)((SurgeTimeMovingAverage.CurrentAverage * multiplier) + ((1 - multiplier) * motionData.AccelerationSurge));
					motionData.AccelerationSway = (float)((SwayTimeMovingAverage.CurrentAverage * multiplier) + ((1 - multiplier) * motionData.AccelerationSway));
					motionData.AccelerationHeave = (float)((HeaveTimeMovingAverage.CurrentAverage * multiplier) + ((1 - multiplier) * motionData.AccelerationHeave));
					motionData.OrientationPitchDegrees = (float)((PitchTimeMovingAverage.CurrentAverage * multiplier) + ((1 - multiplier) * motionData.OrientationPitchDegrees));
				}
			}
			else
			{
				// Clearing the averages means that re-enabling an option starts them from fresh
				// samples rather than old ones.
				SurgeTimeMovingAverage.Clear();
				SwayTimeMovingAverage.Clear();
				HeaveTimeMovingAverage.Clear();
				PitchTimeMovingAverage.Clear();
			}
			return motionData;
		}
	}
}
