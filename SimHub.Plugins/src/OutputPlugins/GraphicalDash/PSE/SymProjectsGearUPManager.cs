/*
 * Builds a SymProjects GearUP driver with a neutral eight-LED mapper for pid 0xDECA, cast to the
 * concrete driver type.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SymProjectsGearUPManager : LedsGenericManager<SymProjectsGearUPDriver>
    {
        public override SymProjectsGearUPDriver GetDriver()
        {
            return (SymProjectsGearUPDriver)SymProjectsGearUPDriver.GetDevice(new NeutralLedsMapper(8), pid: 0xDECA);
        }
    }
}
