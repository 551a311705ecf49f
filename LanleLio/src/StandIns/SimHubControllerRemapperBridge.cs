// Stand-in for the controller remapper bridge device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// The virtual controller driver SimHubControllerRemapperBridgeManager opens; its state is
    /// SimHubControllerRemapperBridgeState.
    /// </summary>
    public class SimHubControllerRemapperBridge : IUSBDriver
    {
        private SimHubControllerRemapperBridge()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No firmware was read: null.
        /// </summary>
        public string FWVersion => null;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static SimHubControllerRemapperBridge GetDevice(int vid, int pid) => null;

        /// <summary>
        /// Nothing is sent: always false.
        /// </summary>
        public bool SendData(SimHubControllerRemapperBridgeState state, bool force) => false;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
