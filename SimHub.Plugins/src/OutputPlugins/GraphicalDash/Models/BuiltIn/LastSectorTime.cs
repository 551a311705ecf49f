/*
 * Supplies the last sector time recorded in the snapshot to the time-text base, shown under the
 * Lap category.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LastSectorTime : TimeTextBase
    {
        public override TimeSpan GetTime(StatusDataBase newdata)
        {
            // newdata is read without a null check, so callers must always pass a snapshot.
            return newdata.LastSectorTime;
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Last Sector Time";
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
