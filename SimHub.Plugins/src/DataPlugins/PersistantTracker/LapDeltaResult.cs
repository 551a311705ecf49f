/*
 * Carries a lap-delta estimate: estimated time, delta, nearest tree entry and position.
 */
using System;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
	public class LapDeltaResult
	{
		public TimeSpan EstimatedTime { get; internal set; }

		public TimeSpan Delta;

		public TreeEntry ClosestPoint;

		public double Position { get; internal set; }
	}
}
