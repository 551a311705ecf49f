/*
 * Supplies the generic LED manager with a RacingFuelBrakeLightDriver from GetDevice, given a
 * NeutralLedsMapper of 20 and 41962, cast to that driver type.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class RacingFuelAcademyBrakeLightManager : LedsGenericManager<RacingFuelBrakeLightDriver>
    {
        public override RacingFuelBrakeLightDriver GetDriver()
        {
            return (RacingFuelBrakeLightDriver)RacingFuelBrakeLightDriver.GetDevice(
                new NeutralLedsMapper(20),41962);
        }
    }
}
