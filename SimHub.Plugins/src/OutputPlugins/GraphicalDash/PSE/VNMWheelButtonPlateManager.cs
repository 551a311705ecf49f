/*
 * Builds a VNM LED driver for one fixed vendor and product id, pairing a nine-LED range with nine
 * button groups listed out of index order.
 */
using LanleLio;
using LanleLio.Mapper;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class VNMWheelButtonPlateManager : LedsGenericManager<VNMLEDsDriver>
    {

        /// <summary>
        /// The base constructor receives the same ids that GetDriver passes to
        /// VNMLEDsDriver.GetDevice, so change both together.
        /// </summary>
        public VNMWheelButtonPlateManager() : base(1155, 0xA3DA)
        {

        }

        public override VNMLEDsDriver GetDriver()
        {
            // Groups 5, 2 and 8 take 3, 3 and 6 LEDs and the other six take one each, giving 18
            // button LEDs and 27 in the mapper.
            return VNMLEDsDriver.GetDevice(
                vendorId: 1155, productId: 0xA3DA, //41946, 1155
                rowLeds: 9, colLeds: 26,
                new PhysicalMapper(
                    new LedRangeMap(start: 0, count: 9), // 9
                    new ButtonGroupMap(index: 5, ledsPerButton: 3), 
                    new ButtonGroupMap(index: 2, ledsPerButton: 3), 
                    new ButtonGroupMap(index: 8, ledsPerButton: 6),
                    new ButtonGroupMap(index: 7, ledsPerButton: 1), 
                    new ButtonGroupMap(index: 6, ledsPerButton: 1), 
                    new ButtonGroupMap(index: 4, ledsPerButton: 1),
                    new ButtonGroupMap(index: 3, ledsPerButton: 1), 
                    new ButtonGroupMap(index: 1, ledsPerButton: 1),
                    new ButtonGroupMap(index: 0, ledsPerButton: 1)
                    ) // left and right wheels have inverted button layout
                );
        }
    }
}
