/*
 * Supplies the previous lap's time from each snapshot to the time-text base, shown under the Lap
 * category.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LastLapTime : TimeTextBase
    {
        public override TimeSpan GetTime(StatusDataBase newdata)
        {
            // newdata is read without a null check, so a snapshot must always be passed.
            return newdata.LastLapTime;
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Last Lap Time";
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
