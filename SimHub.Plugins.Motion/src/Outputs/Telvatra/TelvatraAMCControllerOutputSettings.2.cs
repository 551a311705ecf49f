using SimHub.Plugins.DataPlugins.RGBDriver.ViewModels;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    public class TelvatraAMCControllerOutputSettings : TelvatraControllerOutputSettingsBase
    {
        /// <summary>
        /// Seven outputs, matching AxisToCheck in TelvatraAMCControllerOutput.
        /// </summary>
        public TelvatraAMCControllerOutputSettings() : base(7)
        {}
    }
}
