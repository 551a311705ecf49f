/*
 * Hands the generic LED manager a RacingFuelAcademyGTWheelDriver from GetDevice with a
 * NeutralLedsMapper of 16 and 41822; a null device passes through the cast.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class RacingFuelAcademyGTWheelManager : LedsGenericManager<RacingFuelAcademyGTWheelDriver>
    {
        public override RacingFuelAcademyGTWheelDriver GetDriver()
        {
            return (RacingFuelAcademyGTWheelDriver)RacingFuelAcademyGTWheelDriver.GetDevice(
                new NeutralLedsMapper(16),41822);
        }
        
    }
}
