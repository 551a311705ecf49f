/*
 * Supplies the SymProjectsGearUPDriver: GetDriver requests the device by 57034, using a
 * NeutralLedsMapper constructed with 8.
 */
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SymProjectsGearUPManager : LedsGenericManager<SymProjectsGearUPDriver>
    {
        public override SymProjectsGearUPDriver GetDriver()
        {
            return (SymProjectsGearUPDriver)SymProjectsGearUPDriver.GetDevice(
               new NeutralLedsMapper(8),
               57034);
        }
    }
}
