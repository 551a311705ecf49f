/*
 * Shows fuel used per lap with one decimal. The value is read by name from a computed
 * DataCorePlugin property instead of from the snapshot.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class FuelLiterPerLapsText : DoubleTextBase
    {
        public FuelLiterPerLapsText()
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
                return "Fuel";
            }
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Liters Per Laps";
            }
        }

        public override double? GetValue(ref StatusDataBase newdata)
        {
            // The snapshot argument is ignored, and the value is looked up in the plugin manager's
            // property store.
            object propertyValue = PluginManager.Instance.GetPropertyValue("DataCorePlugin.Computed.Fuel_LitersPerLap");
            if (propertyValue == null)
            {
                return default(double?);
            }
            // A null property returns null above. Otherwise the object must unbox as a double, for
            // example a boxed 2.35 returns 2.35.
            return (double)propertyValue;
        }
    }
}
