using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// A StandardProtocolManager searching its device on the VID/PID it is made with.
    /// </summary>
    public class FixedPIDVIDStandardProtocolManager : StandardProtocolManager
    {
        public FixedPIDVIDStandardProtocolManager()
        {
        }

        public FixedPIDVIDStandardProtocolManager(IPhysicalMapper mapper, int vid, int pid) : base(mapper)
        {
            SetVIDPID(vid, pid);
        }
    }
}
