/*
 * Reports one sector time from the session's best lap. It finds the first valid lap in the history
 * whose lap time equals the best lap time, then reads the chosen sector from that lap's sector
 * details.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    using GameReaderCommon;
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel;
    using System.Linq;

    public class BestLapSectorTime : SectorTime
    {
        public override TimeSpan? GetTime(StatusDataBase newdata)
        {
            // With a null status this comparison is false; the lookup below then yields null.
            if (newdata?.BestLapTime <= TimeSpan.Zero) { return null; }
            var lap = newdata?.SessionLapHistory?.Where(i => i.IsValid).FirstOrDefault(i => i.Laptime == newdata.BestLapTime);
            if (lap == null) { return null; }
            return lap.SectorDetails.GetSectorTime(SectorIndex, IncludePreviousSectorTime);
        }

        [Browsable(false)]
        public override string ComponentTypeName => "Best Lap Sector Time";
        [Browsable(false), JsonIgnore]
        public override string Category => "Lap";
    }
}
