/*
 * Dashboard text showing engine RPM as a whole number, or '0' without data. Updating, formatting
 * and preview come from DoubleTextBase.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    using GameReaderCommon;
    using Newtonsoft.Json;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
    using System.ComponentModel;

    public class RPMText : DoubleTextBase
    {
        public RPMText() : base()
        {
            NoDataText = "0";
            Format = "0";
        }

        [Browsable(false), JsonIgnore]
        public override string Category => "Engine";

        [Browsable(false)]
        public override string ComponentTypeName => "Engine RPM";

        /// <summary>
        /// Passes Rpms through unchanged; a null value keeps the no-data text.
        /// </summary>
        public override double? GetValue(ref StatusDataBase newdata) => newdata.Rpms;
    }
}
