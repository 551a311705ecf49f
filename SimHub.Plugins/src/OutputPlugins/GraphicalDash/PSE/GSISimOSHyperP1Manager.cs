/*
 * Binds vendor 13817, product 4101 to a GSISimOSDriver. Its PhysicalMapper lists seventeen
 * 4-element button groups followed by a 20-LED range, and GetDevice receives 4101 again together
 * with the requested serial number.
 */
using LanleLio;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GSISimOSHyperP1Manager
        : GSISimOSManager
    {
        public GSISimOSHyperP1Manager() : base(13817, 4101) { }

        /// <summary>
        /// This gives 17 × 4 = 68 button elements plus 20 LEDs. GSISimOSHyperP1Manager_Raw binds
        /// the same 4101 with a NeutralLedsMapper of 88, and 68 + 20 = 88.
        /// </summary>
        public override GSISimOSDriver GetDriver() => (GSISimOSDriver)GSISimOSDriver.GetDevice(
            new PhysicalMapper(
                              new ButtonGroupMap(0, 4),
                              new ButtonGroupMap(1, 4),
                              new ButtonGroupMap(2, 4),
                              new ButtonGroupMap(3, 4),
                              new ButtonGroupMap(4, 4),
                              new ButtonGroupMap(5, 4),
                              new ButtonGroupMap(6, 4),
                              new ButtonGroupMap(7, 4),
                              new ButtonGroupMap(8, 4),
                              new ButtonGroupMap(9, 4),
                              new ButtonGroupMap(10, 4),
                              new ButtonGroupMap(11, 4),
                              new ButtonGroupMap(12, 4),
                              new ButtonGroupMap(13, 4),
                              new ButtonGroupMap(14, 4),
                              new ButtonGroupMap(15, 4),
                              new ButtonGroupMap(16, 4),
                new LedRangeMap(0, 20)),
            4101,
            RequestedSerialNumber);
    }
}
