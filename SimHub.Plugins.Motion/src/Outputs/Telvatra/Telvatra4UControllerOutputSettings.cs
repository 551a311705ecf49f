/*
 * Settings for the four-output Telvatra controller; it only passes 4 to the shared base.
 */
namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    public class Telvatra4UControllerOutputSettings : TelvatraControllerOutputSettingsBase
    {
        public Telvatra4UControllerOutputSettings()
            : base(4)
        {
        }
    }
}
