// Written for the VNM device registry: the LED manager of the VNM GT steering wheel; no file declared it. Built like
// VNMWheelButtonPlateManager over VNMLEDsDriver, from the registry's entry: USB ids 0x0483/0xA3D9, no rev LEDs and
// 12 buttons, one default colour (one light) each.
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class VNMGTWheelManager : LedsGenericManager<VNMLEDsDriver>
    {
        public VNMGTWheelManager() : base(0x0483, 0xA3D9)
        {
        }

        /// <summary>
        /// No rev LEDs; the 12 button lights are sent as the driver's other LEDs, one per button.
        /// </summary>
        public override VNMLEDsDriver GetDriver() => (VNMLEDsDriver)VNMLEDsDriver.GetDevice(0x0483, 0xA3D9, 0, 12,
            new PhysicalMapper(new RepeatGroup(new ButtonGroupMap(0, 1), 12)));
    }
}
