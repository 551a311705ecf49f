/*
 * Shows the fuel left in the car, taken from the snapshot's Fuel value, with format "0" and "N/A"
 * as no-data text.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class FuelText : DoubleTextBase
    {
        public FuelText()
        {
            NoDataText = "N/A";
            Format = "0";
        }

        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            get
            {
                return "Fuel";
            }
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Remaining Fuel";
            }
        }

        public override double? GetValue(ref StatusDataBase newdata)
        {
            // Always returns a non-null value, so this method itself never yields null. newdata
            // must not be null.
            return new double?((double)newdata.Fuel);
        }
    }
}
