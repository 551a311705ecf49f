/*
 * Supplies the HID driver for one device: GetDriver wraps ButtonGroupMap(0, 4) in a RepeatGroup
 * with count 8 and EncoderGroupMap(0, 11) in one with count 5, then passes that PhysicalMapper to
 * GetDevice.
 */
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GridByAlnonorMPXHID : LedsGenericManagerWithSerialNumber<AlnoNorUniversalHID>
    {
        public GridByAlnonorMPXHID() : base(0x4D8, 0xE548)
        {
        }

        public override AlnoNorUniversalHID GetDriver()
        {
            return (AlnoNorUniversalHID)AlnoNorUniversalHID.GetDevice(
                  new PhysicalMapper(
                        new RepeatGroup(
                            new ButtonGroupMap(0, 4),
                            8
                        ),
                        new RepeatGroup(
                            new EncoderGroupMap(0, 11),
                            5
                        )
                 ),
                 0xE548,
                 null,
                 0xE549);
        }
    }
}
