/*
 * Supplies the HID driver for one device: GetDriver repeats LedMap(0) 16 times and
 * ButtonGroupMap(0, 4) 16 times inside a PhysicalMapper, then requests the device with 0xE5D3,
 * null and 0xE5D4.
 */
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GridByAlnonorPorsche911RSRHID : LedsGenericManagerWithSerialNumber<AlnoNorUniversalHID>
    {
        public GridByAlnonorPorsche911RSRHID() : base(0x4D8, 0xE5D3)
        {
        }

        public override AlnoNorUniversalHID GetDriver()
        {
            return (AlnoNorUniversalHID)AlnoNorUniversalHID.GetDevice(
                  new PhysicalMapper(
                        new RepeatGroup(
                            new LedMap(0),
                            16
                            ),
                        new RepeatGroup(
                            new ButtonGroupMap(0,4),
                            16
                            )
                        ), 0xE5D3, null, 0xE5D4);
        }
    }
}
