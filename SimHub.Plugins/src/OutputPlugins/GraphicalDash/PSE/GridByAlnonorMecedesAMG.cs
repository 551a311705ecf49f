/*
 * Builds an HID driver with a controller pid. Its mapper lists the LED ranges in the order 2-22,
 * 0-1, 23-24, which covers 25 LEDs.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GridByAlnonorMecedesAMG : LedsGenericManager<AlnoNorUniversalHID>
    {
        public override AlnoNorUniversalHID GetDriver()
        {
            return AlnoNorUniversalHID.GetDevice(new PhysicalMapper(
                new LedRangeMap(start: 2, count: 21),
                new LedRangeMap(start: 0, count: 2),
                new LedRangeMap(start: 23, count: 2)), 
                pid: 0xE5DA,
                controllerPid: 0xE5DB); //58842

        }
    }
}
