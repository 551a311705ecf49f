/*
 * Reads the current lap number from each status packet and hands it to the shared double-text
 * display as a whole number, showing "1" in place of missing data.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LapText : DoubleTextBase
    {
        public LapText()
        {
            NoDataText = "1";
            Format = "0";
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

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Current Lap Number";
            }
        }

        public override double? GetValue(ref StatusDataBase newdata)
        {
            // Wrapping CurrentLap in a new double? means this method never returns null itself.
            return new double?(newdata.CurrentLap);
        }
    }
}
