/*
 * Supplies the running time of the current lap from each snapshot to the time-text base, shown
 * under the Lap category.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class CurrentLapTime : TimeTextBase
    {
        public override TimeSpan GetTime(StatusDataBase newdata)
        {
            // newdata is read without a null check, so callers must always pass a snapshot.
            return newdata.CurrentLapTime;
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Current Lap Time";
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
