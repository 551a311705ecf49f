// Stand-in for the SymProjects iFlag device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using System.Drawing;
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// The matrix driver SymProjectsIFlagManager opens.
    /// </summary>
    public class SymProjectsIFlag : IUSBDriver
    {
        private SymProjectsIFlag()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static SymProjectsIFlag GetDevice(int pid) => null;

        /// <summary>
        /// Nothing is sent: always false.
        /// </summary>
        public bool SendLeds(Color[] colors, bool forceRefresh) => false;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
