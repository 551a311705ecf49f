/*
 * Supplies the HID driver for one device with no serial-number selection: GetDriver passes
 * GetDevice three LED range maps, listed as (2, 21), (0, 2), (23, 2) rather than in ascending
 * first-argument order, plus 0xE5DA, null and 0xE5DB.
 */
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GridByAlnonorMecedesAMG : LedsGenericManager<AlnoNorUniversalHID>
    {
        public override AlnoNorUniversalHID GetDriver()
        {
            return (AlnoNorUniversalHID)AlnoNorUniversalHID.GetDevice(
                  new PhysicalMapper(
                        new LedRangeMap(2, 21),
                        new LedRangeMap(0, 2),
                        new LedRangeMap(23, 2)),
                  0xE5DA,
                  null,
                  0xE5DB);
        }
    }
}
