/*
 * Shows engine water temperature from each snapshot with one decimal and "N/A" as no-data text,
 * under the Engine category.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class WaterTemperatureText : DoubleTextBase
    {
        public WaterTemperatureText()
        {
            NoDataText = "N/A";
            Format = "0.0";
        }

        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            get
            {
                return "Engine";
            }
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Water Temperature";
            }
        }

        public override double? GetValue(ref StatusDataBase newdata)
        {
            // Always returns a non-null value, so this method never yields null. newdata must not
            // be null.
            return new double?((double)newdata.WaterTemperature);
        }
    }
}
