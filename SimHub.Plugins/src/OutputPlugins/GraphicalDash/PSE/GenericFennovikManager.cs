// Written for DeviceDescriptorImplementation (no file declared it): the LEDs of a descriptor-made device on the "fennovik"
// named protocols, over FennovikDriver as the Fennovik managers of FennovikManager.cs, with the device's own ids and mapper.
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GenericFennovikManager : LedsGenericManager<FennovikDriver>
    {
        private readonly IPhysicalMapper mapper;

        public GenericFennovikManager() { }

        /// <summary>
        /// The two protocol values (1, 4 or 255, 1) are those another version of FennovikDriver.GetDevice takes
        /// (FennovikHYPRManager.cs passes 1, 4 there); the driver in the repo takes neither, so they are not used.
        /// </summary>
        public GenericFennovikManager(int vid, int pid, IPhysicalMapper mapper, int protocolValue1, int protocolValue2) : base(vid, pid)
        {
            this.mapper = mapper;
        }

        public override FennovikDriver GetDriver() => (FennovikDriver)FennovikDriver.GetDevice(mapper, Pid, 0, null, Vid);
    }
}
