/*
 * Dashboard text showing the race position as a whole number, or 'N/A' without data. Formatting,
 * prefixes and refresh come from DoubleTextBase.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    using System.ComponentModel;
    using GameReaderCommon;
    using Newtonsoft.Json;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;

    public class RacePositionText : DoubleTextBase
    {
        public RacePositionText() : base()
        {
            NoDataText = "N/A";
            Format = "0";
        }

        [Browsable(false), JsonIgnore]
        public override string Category => "Race";

        [Browsable(false), JsonIgnore]
        public override string ComponentTypeName => "Race Position";

        /// <summary>
        /// The position is passed through unchanged; null keeps 'N/A'.
        /// </summary>
        public override double? GetValue(ref StatusDataBase newdata) => newdata.Position;
    }
}
