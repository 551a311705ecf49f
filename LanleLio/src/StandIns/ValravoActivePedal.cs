// Stand-in for the Valravo active pedal device driver: the device's protocol is not in the repo, so Start finds no device (IsConnected stays false) and nothing is sent.
using System;

namespace LanleLio.USBDevice
{
    /// <summary>
    /// The pedal set ValravoPedalsHaptic drives: per pedal, presence, position and vibration.
    /// </summary>
    public class ValravoActivePedal : IDisposable
    {
        public bool IsConnected => false;

        public bool ClutchPresent => false;

        public bool BrakePresent => false;

        public bool ThrottlePresent => false;

        public double ClutchPosition => 0;

        public double BrakePosition => 0;

        public double ThrottlePosition => 0;

#pragma warning disable CS0067 // never raised: no session is ever opened
        public event EventHandler SessionLost;

        public event EventHandler DevicesInfoChanged;
#pragma warning restore CS0067

        public void Init(string applicationName, string vendorName, string version, int timeoutMs)
        {
        }

        /// <summary>
        /// Finds no device: IsConnected stays false.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Nothing is sent: always false.
        /// </summary>
        public bool SetClutch(double gain, int frequency) => false;

        public bool SetBrake(double gain, int frequency) => false;

        public bool SetThrottle(double gain, int frequency) => false;

        public void Dispose()
        {
        }
    }
}
