/*
 * Gives a sector time from the last entry of the session lap history, using the sector index and
 * cumulative flag inherited from SectorTime.
 */
using GameReaderCommon;
using System;
using System.ComponentModel;
using System.Linq;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LastLapSectorTime : SectorTime
    {
        public override TimeSpan? GetTime(StatusDataBase newdata)
        {
            // A null snapshot, a null history or an empty history gives a null entry, so the
            // method then returns null.
            LapHistoryEntry lapHistoryEntry = newdata?.SessionLapHistory?.LastOrDefault();
            // Missing sector details on that entry also give null. Otherwise GetSectorTime
            // receives both sector settings unchanged.
            return lapHistoryEntry?.SectorDetails?.GetSectorTime(SectorIndex, IncludePreviousSectorTime);
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Last Lap Sector Time";
            }
        }

        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            get
            {
                return "Lap";
            }
        }
    }
}
