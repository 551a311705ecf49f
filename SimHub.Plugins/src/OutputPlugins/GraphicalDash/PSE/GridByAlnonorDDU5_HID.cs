/*
 * Supplies the HID driver for one device: GetDriver builds a PhysicalMapper from an LED range map
 * and an encoder range map, then requests the device with 0xE547, the value also given to the base
 * constructor, and the base's RequestedSerialNumber.
 */
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GridByAlnonorDDU5_HID : LedsGenericManagerWithSerialNumber<AlnoNorUniversalHID>
    {
        public GridByAlnonorDDU5_HID() : base(0x4D8, 0xE547)
        {
        }

        public override AlnoNorUniversalHID GetDriver()
        {
            return (AlnoNorUniversalHID)AlnoNorUniversalHID.GetDevice(
                  new PhysicalMapper(
                      new LedRangeMap(0, 20),
                      new EncodersRangeMap(0, 18)),
                  0xE547,
                  RequestedSerialNumber);
        }
    }

}
