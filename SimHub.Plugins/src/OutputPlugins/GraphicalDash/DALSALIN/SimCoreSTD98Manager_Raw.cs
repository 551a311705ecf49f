/*
 * Supplies the generic LED manager with its SimCoreSTD98Driver by asking the driver class for a
 * device built on a neutral LED mapper.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DALSALIN
{
    public class SimCoreSTD98Manager_Raw : LedsGenericManager<LanleLio.SimCoreSTD98Driver>
    {
        public override LanleLio.SimCoreSTD98Driver GetDriver()
        {
            return (LanleLio.SimCoreSTD98Driver)LanleLio.SimCoreSTD98Driver.GetDevice(new LanleLio.Mapper.NeutralLedsMapper(null), 300);
        }
    }
}
