// Written for the Nextion plugin: what the Nextion page parser reads of a binding beside
// its formula: the text format, and the colour gradient of the ColorGradient mode.
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public partial class DashboardBindingData
    {
        /// <summary>
        /// .NET format of the value, e.g. "0.0".
        /// </summary>
        public string FormatString { get; set; }

        public double StartColorValue { get; set; }

        public double? MiddleColorValue { get; set; }

        public double EndColorValue { get; set; } = 100;

        public string StartColor { get; set; } = "#FF00FF00";

        public string MiddleColor { get; set; }

        public string EndColor { get; set; } = "#FFFF0000";

        public bool IsColorGradient => Mode == BindingMode.ColorGradient;

        public string Format(object value)
        {
            return string.Format("{0:" + FormatString + "}", value);
        }

        /// <summary>
        /// The gradient's colour for the value.
        /// </summary>
        public System.Windows.Media.Color GetColor(double value)
        {
            return ColorHelper.GetColor(value, StartColorValue, MiddleColorValue, EndColorValue, StartColor, MiddleColor, EndColor);
        }
    }
}
