/*
 * Reports a sector time for the lap in progress, read from the live data's sector details using
 * the configured sector index and, when the setting asks for it, including the earlier sectors'
 * time.
 */
using System;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText.Imp
{
    public class CurrentLapSectorTime : TimespanBehaviorBase
    {
        public CurrentLapSectorTime() : base("Telemetry", "Current Lap Sector Time", TimeSpan.FromSeconds(32.235), TimeFormat.ShortTime)
        {
        }

        public override TimeSpan? GetValue(GameData data)
        {
            // Gives null when there is no data or no sector details yet.
            return data.NewData?.SectorDetails?.GetSectorTime(Settings.SectorIndex, includePreviousSectorsTime: Settings.IncludePreviousSectorTime);
        }

        /// <summary>
        /// Returns true, as the best lap and last lap sector time behaviors here also do.
        /// </summary>
        public override bool IsSectorBehavior()
        {
            return true;
        }
    }
}
