/*
 * Hands the generic LED manager a RacingFuelGTEVODriver from GetDevice, using a NeutralLedsMapper
 * of 12 and 42176, cast to the driver type.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class RacingFuelAcademyGTEVOWheelManager : LedsGenericManager<RacingFuelGTEVODriver>
    {
        public override RacingFuelGTEVODriver GetDriver()
        {
            return (RacingFuelGTEVODriver)RacingFuelGTEVODriver.GetDevice(
                new NeutralLedsMapper(12),42176);
        }
    }
}
