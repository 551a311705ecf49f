// Stand-in for the AlnoNor universal (serial-port) device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;
using LanleLio.Mapper;
using TaltaZa.Serial;

namespace LanleLio
{
    /// <summary>
    /// The LED driver of the serial-port AlnoNor devices (GridByAlnonorBrows, AlnoNorUniversalWithSN).
    /// </summary>
    public class AlnoNorUniversal : ILedDriverBase
    {
        private AlnoNorUniversal()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static AlnoNorUniversal GetDevice(IPhysicalMapper mapper, SerialPortRequest request) => null;

        /// <summary>
        /// No device is found, whatever serial number is asked for: always null.
        /// </summary>
        public static AlnoNorUniversal GetDevice(IPhysicalMapper mapper, double snMinimumVersion, string requestedSerialNumber, SerialPortRequest request) => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
