/*
 * Obtains a driver by first asking a SimagicGTNeoManager for its SimagicGTNeoDriver and, only when
 * that yields null, building a SimagicWheelDriver over the same 19-entry mapping and 2053.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimagicGTNeoManagerNew : LedsGenericManager<LanleLio.Interfaces.ILedButtonsDriver>
    {
        public override int ForceRefreshDelaySeconds => 2;
        /// <summary>
        /// Initialized with this manager, so unless reassigned the ?. always reaches its GetDriver,
        /// and each call here repeats that manager's GetDevice lookup.
        /// </summary>
        private SimagicGTNeoManager  SimagicGTNeoManagerLegacy = new SimagicGTNeoManager();
        public override LanleLio.Interfaces.ILedButtonsDriver GetDriver()
        {
            // The fallback adds the named arguments wheelButtonLeds 73 and rpmIndexes 22, 10, 34,
            // 46; its entries match SimagicGTNeoManager's list one for one, so the two lists must
            // be edited together to keep both paths alike.
            return  SimagicGTNeoManagerLegacy?.GetDriver()?? SimagicWheelDriver.GetDevice(
                new PhysicalMapper(
                    new IMap[]
                    {
                        new ButtonGroupMap(0, 1),
                        new ButtonGroupMap(1, 1), 
                        new ButtonGroupMap(2, 1), 
                        new ButtonGroupMap(3, 1),
                        new ButtonGroupMap(4, 1), 
                        new ButtonGroupMap(5, 1),
                        new ButtonGroupMap(6, 1), 
                        new ButtonGroupMap(7, 1),
                        new ButtonGroupMap(8, 1), 
                        new ButtonGroupMap(9, 1),
                        new ButtonGroupMap(10, 12), 
                        new ButtonGroupMap(11, 12),
                        new ButtonGroupMap(12, 12),
                        new ButtonGroupMap(13, 12),
                        new LedRangeMap(0, 15), 
                        new ButtonGroupMap(14, 1),
                        new ButtonGroupMap(15, 1),
                        new ButtonGroupMap(16, 1),
                        new ButtonGroupMap(17, 1)
                    }), 2053, wheelButtonLeds:73, rpmIndexes: new [] { 22, 10, 34, 46 });
        }
    }
}
