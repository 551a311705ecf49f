/*
 * Shows the main CPU load as a percentage. The value is read from the system-info plugin's
 * settings, not from game data, so the component is marked as not game-dependent.
 */
using GameReaderCommon;
using SimHub.Plugins.DataPlugins;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class ComputerCPULoadText : DoubleTextBase
    {
        public ComputerCPULoadText()
        {
            NoDataText = "0";
            Format = "0";
            GameDependant = false;
            TextAfterValue = "%";
        }

        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            get
            {
                return "System";
            }
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "CPU Load";
            }
        }

        public override double? GetValue(ref StatusDataBase newdata)
        {
            // Every link in this chain is null-conditional. A missing plugin, settings object or
            // load entry therefore ends in null, and the method returns null instead of throwing.
            object value = ((PluginManager.Instance.GetPlugin<SystemInfosProvider>())?.Settings?.MainCPULoad)?.GetValue();
            if (value != null)
            {
                string text = value as string;
                if (text != null)
                {
                    // TryParse uses the current culture. A string that fails to parse leaves
                    // result at 0, so it comes back as 0, while "12.5" gives 12.5.
                    double.TryParse(text, out double result);
                    return result;
                }
                return Convert.ToDouble(value);
            }
            return default(double?);
        }
    }
}
