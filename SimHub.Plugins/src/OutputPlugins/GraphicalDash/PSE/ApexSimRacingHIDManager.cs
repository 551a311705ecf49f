/*
 * Binds vendor 1155, product 22352 to an ApexSimRacingHIDDriver over three LED ranges. The middle
 * range uses button board brightness and the outer two use main brightness.
 */
using LanleLio;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class ApexSimRacingHIDManager : LedsGenericManager<ApexSimRacingHIDDriver>
    {
        public ApexSimRacingHIDManager() : base(1155, 22352) { }

        /// <summary>
        /// The ranges abut, since 0 + 9 = 9 and 9 + 16 = 25. GetDevice is given productId 42096,
        /// which is separate from the 22352 passed to the base.
        /// </summary>
        public override ApexSimRacingHIDDriver GetDriver() => (ApexSimRacingHIDDriver)
            ApexSimRacingHIDDriver.GetDevice(
            new PhysicalMapper(
                new LedRangeMap(0, 9, brightnessSource: BrightnessSource.MainBrightness),
                new LedRangeMap(9, 16, brightnessSource: BrightnessSource.ButtonboardBrightness),
                new LedRangeMap(25, 9, brightnessSource: BrightnessSource.MainBrightness)
                ), productId: 42096);
    }
}
