// Stand-in for the AlnoNor RaceX device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// The LED driver AlnoNorRaceXManager opens.
    /// </summary>
    public class AlnoNorRaceXDriver : ILedDriverBase
    {
        private AlnoNorRaceXDriver()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static AlnoNorRaceXDriver GetDevice(int pid) => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
