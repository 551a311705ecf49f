using LanleLio;
using LanleLio.Mapper;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    //these wheels leds are mapped directly to simhub
    public class GridByAlnonorPorsche911RSRHID : LedsGenericManagerWithSerialNumber<AlnoNorUniversalHID>
    {
        /// <summary>
        /// Vendor id 1240 and product id 0xE5D3 are given to the base for serial-number lookup.
        /// </summary>
        public GridByAlnonorPorsche911RSRHID() : base(1240, 0xE5D3) //58835
        {

        }
        public override AlnoNorUniversalHID GetDriver()
        {
            // Maps 16 single LEDs, then 16 groups of 4 button LEDs. The controller product id is
            // 0xE5D4.
            return (AlnoNorUniversalHID)AlnoNorUniversalHID.GetDevice(new PhysicalMapper(
                   new RepeatGroup(new LedMap(0), 16),
                   new RepeatGroup(new ButtonGroupMap(0, 4), 16)// on alnonor dash you have 16 rotaries + 64 buttons
               ), pid: 0xE5D3, null, 0xE5D4);
        }
    }
}
