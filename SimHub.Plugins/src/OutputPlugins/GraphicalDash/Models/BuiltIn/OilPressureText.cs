/*
 * Shows the game's oil pressure in the Engine group. The constructor sets a one-decimal format and
 * "N/A" as the no-data text, and GetValue passes the nullable reading from the status data
 * straight through.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class OilPressureText : DoubleTextBase
    {
        public OilPressureText()
        {
            NoDataText = "N/A";
            Format = "0.0";
        }

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            get => "Engine";
        }

        [Browsable(false)]
        public override string ComponentTypeName => "Oil Pressure";

        public override double? GetValue(ref GameReaderCommon.StatusDataBase newdata)
        {
                return newdata.OilPressure;
        }
    }
}
