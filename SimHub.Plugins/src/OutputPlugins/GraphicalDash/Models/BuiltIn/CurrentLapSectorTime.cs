/*
 * Gives one sector's time for the lap in progress, using the sector index and cumulative flag
 * inherited from SectorTime.
 */
using GameReaderCommon;
using System;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class CurrentLapSectorTime : SectorTime
    {
        public override TimeSpan? GetTime(StatusDataBase newdata)
        {
            // A null snapshot or null sector details gives null instead of an exception. Both
            // sector settings are passed straight to GetSectorTime.
            return (newdata?.SectorDetails)?.GetSectorTime(SectorIndex, IncludePreviousSectorTime);
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Current Lap Sector Time";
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
