/*
 * Sector time taken from the last lap in the session history. Any missing link in the chain yields
 * null.
 */
using System;
using System.Linq;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText.Imp
{
    public class LastLapSectorTime : TimespanBehaviorBase
    {
        public LastLapSectorTime() : base("Telemetry", "Last Lap Sector Time", TimeSpan.FromSeconds(32.235), TimeFormat.ShortTime)
        {
        }

        public override TimeSpan? GetValue(GameData data)
        {
            // The lap's validity is not checked here, unlike in the best-lap variant.
            return data.NewData?.SessionLapHistory?.LastOrDefault()?.SectorDetails?.GetSectorTime(Settings.SectorIndex, includePreviousSectorsTime: Settings.IncludePreviousSectorTime);
        }

        public override bool IsSectorBehavior()
        {
            return true;
        }
    }
}
