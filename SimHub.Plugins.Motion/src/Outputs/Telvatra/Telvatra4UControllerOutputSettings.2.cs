/*
 * Controller settings with four outputs; everything else comes from the shared base.
 */
namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    public class Telvatra4UControllerOutputSettings : TelvatraControllerOutputSettingsBase
    {
        public Telvatra4UControllerOutputSettings() : base(4)
        {}
    }
}
