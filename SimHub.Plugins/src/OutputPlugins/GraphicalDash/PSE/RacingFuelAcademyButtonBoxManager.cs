/*
 * Supplies the generic LED manager with a RacingFuelAcademyButtonBoxDriver from GetDevice, given a
 * NeutralLedsMapper of 20 and 41998; the cast lets a null result pass through.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class RacingFuelAcademyButtonBoxManager : LedsGenericManager<RacingFuelAcademyButtonBoxDriver>
    {
        public override RacingFuelAcademyButtonBoxDriver GetDriver()
        {
            return (RacingFuelAcademyButtonBoxDriver)RacingFuelAcademyButtonBoxDriver.GetDevice(
                new NeutralLedsMapper(20),41998);
        }
    }
}
