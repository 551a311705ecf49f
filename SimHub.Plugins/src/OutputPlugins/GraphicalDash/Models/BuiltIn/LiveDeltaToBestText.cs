/*
 * Shows the live delta to the session best lap in seconds with two decimals. The value is read
 * from a persistent tracker plugin property, not from the snapshot.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LiveDeltaToBestText : DoubleTextBase
    {
        public LiveDeltaToBestText()
        {
            NoDataText = "-";
            Format = "0.00";
            // Requests a sign on every value, not only on negative ones.
            AlwaysAppendSign = true;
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
                return "Live delta to best";
            }
        }

        public override double? GetValue(ref StatusDataBase newdata)
        {
            // The snapshot is not used. A null property returns null, otherwise the object must
            // unbox as a double, for example a boxed -0.31 returns -0.31.
            object propertyValue = PluginManager.Instance.GetPropertyValue("PersistantTrackerPlugin.SessionBestLiveDeltaSeconds");
            if (propertyValue != null)
            {
                return (double)propertyValue;
            }
            return default(double?);
        }
    }
}
