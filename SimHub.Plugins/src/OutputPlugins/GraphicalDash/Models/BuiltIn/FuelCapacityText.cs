/*
 * Displays the car's fuel capacity, taken from the snapshot's MaxFuel, with "N/A" as the no-data
 * text and format "0".
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class FuelCapacityText : DoubleTextBase
    {
        public FuelCapacityText()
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
                return "Fuel Capacity";
            }
        }

        public override double? GetValue(ref StatusDataBase newdata)
        {
            // The value is always wrapped in a non-null double?, so this method never returns
            // null. newdata must not be null.
            return new double?((double)newdata.MaxFuel);
        }
    }
}
