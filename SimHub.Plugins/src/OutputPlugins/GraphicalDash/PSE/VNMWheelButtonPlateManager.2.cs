/*
 * Supplies the VNMLEDsDriver for one device: the pair 0x483, 0xA3DA goes both to the base
 * constructor and to GetDevice, which also receives 9, 26 and a PhysicalMapper whose
 * LedRangeMap(0, 9) repeats that 9.
 */
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class VNMWheelButtonPlateManager : LedsGenericManager<VNMLEDsDriver>
    {
        public VNMWheelButtonPlateManager() : base(0x483, 0xA3DA)
        {
        }

        public override VNMLEDsDriver GetDriver()
        {
            return (VNMLEDsDriver)VNMLEDsDriver.GetDevice(0x483, 0xA3DA, 9, 26,
                 new PhysicalMapper(
                      new LedRangeMap(0, 9),
                      new ButtonGroupMap(5, 3),
                      new ButtonGroupMap(2, 3),
                      new ButtonGroupMap(8, 6),
                      new ButtonGroupMap(7, 1),
                      new ButtonGroupMap(6, 1),
                      new ButtonGroupMap(4, 1),
                      new ButtonGroupMap(3, 1),
                      new ButtonGroupMap(1, 1),
                      new ButtonGroupMap(0, 1)));
        }
    }
}
