/*
 * Estimates a yaw rate and its rate of change from timestamped yaw samples. It differences the
 * newest value against the oldest one kept in a window of roughly 150 ms.
 */
using SimHub.Plugins;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameReaderCommon
{
	internal class AngleAccelerationCleaner
	{
		Queue<(TimeSpan, double)> data = new Queue<(TimeSpan, double)>();

		Queue<(TimeSpan, double)> velocitydata = new Queue<(TimeSpan, double)>();

		public double LastAcceleration { get; private set; }

		double? lastVelocity;

		TimeSpan? lastVelocityTime;

		internal double GetVelocity(double orientationYaw, TimeSpan time)
		{
			data.Enqueue((time, orientationYaw));

			// Drops samples older than 150 ms but stops at two, so a slow caller still gets a
			// difference over a longer span.
			while ((time - data.First().Item1).TotalMilliseconds > 150 && data.Count > 2)
			{
				data.Dequeue();
			}

			if (data.Count > 1)
			{
                var last = data.First();

				// The angle gap between the newest and the oldest kept sample is divided by their
				// time gap in seconds, which gives a per-second rate.
				double vel = GeometryUtilities.AnglesDifference(orientationYaw, last.Item2) / (time - last.Item1).TotalSeconds;

                velocitydata.Enqueue((time, vel));

				while ((time - velocitydata.First().Item1).TotalMilliseconds > 150 && velocitydata.Count > 2)
				{
					velocitydata.Dequeue();
				}

				// Acceleration needs at least three velocity samples; with fewer it is reported as
				// zero.
				if (velocitydata.Count > 2)
				{
					var lastvel = velocitydata.First();

					LastAcceleration = (vel - lastvel.Item2) / (time - lastvel.Item1).TotalSeconds;
                }
				else
                {
					LastAcceleration = 0;
                }


                lastVelocity = vel;
				lastVelocityTime = time;

				return vel;
			}

			// A single sample gives nothing to difference, so velocity and acceleration both
			// report zero.
			lastVelocity = null; 
			lastVelocityTime = null;
			LastAcceleration = 0;
			return 0;
		}
	}
}
