/*
 * Supplies the best lap time from each status snapshot to the time-text base, which displays it as
 * a Lap component.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class BestLapTime : TimeTextBase
    {
        public override TimeSpan GetTime(StatusDataBase newdata)
        {
            return newdata.BestLapTime;
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Best Lap Time";
            }
        }

        /// <summary>
        /// Category is hidden from the property grid and also left out of JSON. ComponentTypeName
        /// is only hidden.
        /// </summary>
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
