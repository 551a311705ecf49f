/*
 * Obsolete dashboard text showing the front-right tyre temperature as a whole number followed by
 * '°', or 'N/A' without data. Formatting and refresh come from DoubleTextBase.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    using System;
    using System.ComponentModel;
    using GameReaderCommon;
    using Newtonsoft.Json;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;

    [Obsolete]
    public class TyreFrontRightTempText : DoubleTextBase
    {
        public TyreFrontRightTempText() : base()
        {
            NoDataText = "N/A";
            Format = "0";
            TextAfterValue = "°";
        }

        [Browsable(false), JsonIgnore]
        public override string Category => "Tyres";

        [Browsable(false)]
        public override string ComponentTypeName => "Front Right Tyre Temperature";

        /// <summary>
        /// TyreTemperatureFrontRight is returned unconverted; null keeps 'N/A'.
        /// </summary>
        public override double? GetValue(ref StatusDataBase newdata) => newdata.TyreTemperatureFrontRight;
    }
}
