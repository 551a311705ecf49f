using LanleLio;
using LanleLio.Mapper;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// LEDs of a board running the standard firmware, driven through LanleLio's StandardProtocolDriver. The device is
    /// searched on the VID/PID given by SetVIDPID, else on every serial port; without a mapper the physical LEDs
    /// are the logical ones (NeutralLedsMapper).
    /// </summary>
    public class StandardProtocolManager : LedsGenericManager<StandardProtocolDriver>
    {
        private readonly IPhysicalMapper mapper;
        private SerialPortRequest request;

        public StandardProtocolManager()
        {
        }

        public StandardProtocolManager(IPhysicalMapper mapper)
        {
            this.mapper = mapper;
        }

        public void SetVIDPID(int vid, int pid)
        {
            request = new SerialPortRequest(vid, pid);
            ResetDetection();
        }

        public override StandardProtocolDriver GetDriver()
        {
            return StandardProtocolDriver.GetDevice(mapper ?? new NeutralLedsMapper(), null, request == null ? new SerialPortRequest[0] : new[] { request }) as StandardProtocolDriver;
        }
    }
}
