/*
 * Settings for the AMC Telvatra controller; it only passes seven outputs to the shared base.
 */
namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    public class TelvatraAMCControllerOutputSettings : TelvatraControllerOutputSettingsBase
    {
        public TelvatraAMCControllerOutputSettings()
            : base(7)
        {
        }
    }
}
