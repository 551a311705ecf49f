/*
 * Describes one device with vendor id 0x35F9 and product id 0x1007 so that GetDriver can open it
 * through GSISimOSDriver.GetDevice. The PhysicalMapper gets 17 groups of 4 buttons each, 68
 * buttons in all, and one LED range. RequestedSerialNumber from the base class is passed through
 * to select the unit.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// Only GetDriver is overridden, so the rest of the device handling comes from GSISimOSManager.
    /// </summary>
    public class GSISimOSHyperSLManager : GSISimOSManager
    {
        /// <summary>
        /// The product id 0x1007 is given again to GetDevice in GetDriver, so a change here needs
        /// the same change there.
        /// </summary>
        public GSISimOSHyperSLManager() : base(0x35F9, 0x1007)
        {
        }

        /// <summary>
        /// Same 17-by-4 button layout as the Hyper P1 manager with 18 LEDs instead of 20.
        /// </summary>
        public override GSISimOSDriver GetDriver() => (GSISimOSDriver)GSISimOSDriver.GetDevice(new PhysicalMapper(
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
                   new LedRangeMap(0, 18)), 0x1007, RequestedSerialNumber);

    }
}
