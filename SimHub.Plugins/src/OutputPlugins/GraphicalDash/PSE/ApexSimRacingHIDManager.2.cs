/*
 * Builds the driver from a PhysicalMapper with three LedRangeMaps laid end to end. Each range's
 * first argument equals the previous range's first plus its second (0 + 9 = 9, 9 + 16 = 25). The
 * middle range uses BrightnessSource.Single and both outer ranges use Fixed100.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class ApexSimRacingHIDManager : LedsGenericManager<ApexSimRacingHIDDriver>
    {
        public ApexSimRacingHIDManager() : base(0x483, 0x5750)
        {
        }

        public override ApexSimRacingHIDDriver GetDriver() => (ApexSimRacingHIDDriver)ApexSimRacingHIDDriver.GetDevice(new PhysicalMapper(
                    new LedRangeMap(0, 9, BrightnessSource.Fixed100),

                    new LedRangeMap(9, 16, BrightnessSource.Single),
                    
                    new LedRangeMap(25, 9, BrightnessSource.Fixed100)), 0xA470);
    }
}
