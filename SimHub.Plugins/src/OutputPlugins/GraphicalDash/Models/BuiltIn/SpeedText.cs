/*
 * Dashboard text showing the current speed from SpeedLocal with no decimals, or '0' without data.
 * Formatting and refresh come from DoubleTextBase.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    using GameReaderCommon;
    using Newtonsoft.Json;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
    using System.ComponentModel;

    public class SpeedText : DoubleTextBase
    {
        public SpeedText() : base()
        {
            NoDataText = "0";
            Format = "0";
        }

        [Browsable(false), JsonIgnore]
        public override string Category => "Engine";

        [Browsable(false)]
        public override string ComponentTypeName => "Current Speed";

        /// <summary>
        /// The value is passed through unconverted; null keeps '0'.
        /// </summary>
        public override double? GetValue(ref StatusDataBase newdata) => newdata.SpeedLocal;
    }
}
