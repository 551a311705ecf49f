/*
 * Describes one device with vendor id 0x35F9 and product id 0x1009 so that GetDriver can open it
 * through GSISimOSDriver.GetDevice. The PhysicalMapper lists 17 button groups, numbered 0 to 16,
 * holding 46 buttons in all (24, then 5, then 17), plus one LED range. The serial number comes
 * from the base class.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// Only GetDriver is overridden, so the rest of the device handling comes from GSISimOSManager.
    /// </summary>
    public class GSISimOSGXLV2Manager : GSISimOSManager
    {
        /// <summary>
        /// The product id 0x1009 is given again to GetDevice in GetDriver, so a change here needs
        /// the same change there.
        /// </summary>
        public GSISimOSGXLV2Manager() : base(0x35F9, 0x1009)
        {
        }

        /// <summary>
        /// Same button layout as the Formula Pro Elite V2 manager but with 16 LEDs instead of 20.
        /// </summary>
        public override GSISimOSDriver GetDriver() => (GSISimOSDriver)GSISimOSDriver.GetDevice(new PhysicalMapper(
                new ButtonGroupMap(0, 5),
                new ButtonGroupMap(1, 4),
                new ButtonGroupMap(2, 5),
                new ButtonGroupMap(3, 5),
                new ButtonGroupMap(4, 5),
                
                new ButtonGroupMap(5, 2),
                new ButtonGroupMap(6, 2),
                new ButtonGroupMap(7, 1),
                
                new ButtonGroupMap(8, 2),
                new ButtonGroupMap(9, 2),
                new ButtonGroupMap(10, 2),
                new ButtonGroupMap(11, 2),
                new ButtonGroupMap(12, 2),
                new ButtonGroupMap(13, 1),
                new ButtonGroupMap(14, 2),
                new ButtonGroupMap(15, 2),
                new ButtonGroupMap(16, 2),

                new LedRangeMap(0, 16)), 0x1009, RequestedSerialNumber);
    }
}
