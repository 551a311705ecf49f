using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// LEDs of a Base Performance Simulators FW1 wheel, driven through LanleLio's BasePerformanceHIDDriver on the
    /// product id given; without a mapper the physical LEDs are the logical ones (NeutralLedsMapper).
    /// </summary>
    public class BasePerformanceFW1Manager : LedsGenericManager<BasePerformanceHIDDriver>
    {
        private readonly IPhysicalMapper mapper;
        private readonly int pid;

        public BasePerformanceFW1Manager()
        {
        }

        public BasePerformanceFW1Manager(IPhysicalMapper mapper, int pid)
        {
            this.mapper = mapper;
            this.pid = pid;
        }

        public override BasePerformanceHIDDriver GetDriver()
        {
            return BasePerformanceHIDDriver.GetDevice(mapper ?? new NeutralLedsMapper(), pid) as BasePerformanceHIDDriver;
        }
    }
}
