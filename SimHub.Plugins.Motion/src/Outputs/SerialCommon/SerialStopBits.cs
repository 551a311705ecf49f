using System.IO.Ports;
using TaltaZa;
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.SerialCommon
{
    /// <summary>
    /// Specifies the number of stop bits to be used.
    /// </summary>
    public enum SerialStopBits
    {
        /// <summary>
        /// None takes 0, the value of StopBits.None, which SerialPort rejects when assigned.
        /// </summary>
        None,
        [LocDescription("SerialStopBits", "1")]
        One = StopBits.One,
        [LocDescription("SerialStopBits", "2")]
        Two = StopBits.Two,
        [LocDescription("SerialStopBits", "1.5")]
        OnePointFive = StopBits.OnePointFive
    }
}
