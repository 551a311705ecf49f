/*
 * Sector time taken from the session's best lap, which is found by matching BestLapTime against
 * the valid laps in the lap history.
 */
using System;
using System.Linq;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText.Imp
{
    public class BestLapSectorTime : TimespanBehaviorBase
    {
        public BestLapSectorTime() : base("Telemetry", "Best Lap Sector Time", TimeSpan.FromSeconds(32.235), TimeFormat.ShortTime)
        {
        }

        public override TimeSpan? GetValue(GameData data)
        {
            // Missing data or a best lap of zero or less yields no value.
            if (data.NewData?.BestLapTime > TimeSpan.Zero)
            {
                // Laps marked invalid are skipped. If several valid laps share the best time, the
                // earliest in the history is used.
                var lap = data.NewData?.SessionLapHistory?.Where(i => i.IsValid).FirstOrDefault(i => i.Laptime == data.NewData.BestLapTime);
                if (lap == null)
                {
                    return default;
                }

                // The settings choose the sector and whether earlier sectors are added in.
                return lap.SectorDetails.GetSectorTime(Settings.SectorIndex, includePreviousSectorsTime: Settings.IncludePreviousSectorTime);
            }

            return default;
        }

        public override bool IsSectorBehavior()
        {
            return true;
        }
    }
}
