/*
 * Adapts a ValravoActivePedal session to the driver interfaces used by the haptic managers. Create
 * initializes and starts the session, returning a wrapper only while it reports a connection.
 * Motors writes per-pedal vibration and refreshes IsConnected. UpdatePositions copies pedal
 * positions into AxisStates, which callers read afterwards.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
    using System;
    using System.Timers;

    using LanleLio;
    using LanleLio.Interfaces;
    using LanleLio.Base;
    using LanleLio.USBDevice;

    // using TaltaZa.USB.Interfaces;
    using TaltaZa.Serial;
    using TaltaZa.Extensions;
    // using TaltaZa.Identifier;

    /// <summary>
    /// Wraps ValravoActivePedal. Index 0 is clutch, 1 is brake and 2 is throttle, both in
    /// MotorStates and in AxisStates.
    /// </summary>
    public class ValravoPedalsHaptic : DriverBase, IDisposable, IUSBDriver, IAxisStatesDevice
    {
        /// <summary>
        /// Set once in the constructor. Motors and UpdatePositions dereference it without a null
        /// check.
        /// </summary>
        private ValravoActivePedal ap;

        /// <summary>
        /// Only pedals reported present are written. Each gain is multiplied by 20 before sending,
        /// so a gain of 0.5 goes out as 10, together with the entry's frequency.
        /// </summary>
        public bool Motors(MotorStates states, bool force)
        {
            if (ap.ThrottlePresent)
                ap.SetThrottle(LinqExtensions.ItemAtIndexOrDefault(states.States, 2).Gain * 20, LinqExtensions.ItemAtIndexOrDefault(states.States, 2).Frequency);
            if (ap.BrakePresent)
                ap.SetBrake(LinqExtensions.ItemAtIndexOrDefault(states.States, 1).Gain * 20, LinqExtensions.ItemAtIndexOrDefault(states.States, 1).Frequency);
            if (ap.ClutchPresent)
                ap.SetClutch(LinqExtensions.ItemAtIndexOrDefault(states.States, 0).Gain * 20, LinqExtensions.ItemAtIndexOrDefault(states.States, 0).Frequency);

            // Copies the session's state after every write, so a lost pedal shows up as
            // disconnected on the next update.
            IsConnected = ap.IsConnected;

            // The result is true even when no pedal is present or the session has dropped.
            return true;
        }

        /// <summary>
        /// A fixed array of three, filled only by UpdatePositions. The same instance is updated in
        /// place.
        /// </summary>
        public double[] AxisStates { get; } = new double[3];

        public ValravoPedalsHaptic(ValravoActivePedal ap)
        {
            this.ap = ap;
            // Starts connected because Create builds this object only after the session reports a
            // connection.
            IsConnected = true;

            // A lost session or a changed device list marks the wrapper disconnected. Only Motors
            // can set IsConnected again.
            ap.SessionLost += (s, reason) => IsConnected = false;
            ap.DevicesInfoChanged += (s, reason) => IsConnected = false;
        }

        /// <summary>
        /// These read as false when no session is attached.
        /// </summary>
        public bool ClutchConnected => ap?.ClutchPresent ?? false;
        public bool BrakeConnected => ap?.BrakePresent ?? false;
        public bool ThrottleConnected => ap?.ThrottlePresent ?? false;

        /// <summary>
        /// Must be called before reading AxisStates to get current positions, in clutch, brake,
        /// throttle order.
        /// </summary>
        public void UpdatePositions()
        {
            AxisStates[0] = ap.ClutchPosition;
            AxisStates[1] = ap.BrakePosition;
            AxisStates[2] = ap.ThrottlePosition;
        }

        public void Clear()
        {
            
        }

        public void Dispose() => ap?.Dispose();

        /// <summary>
        /// Returns null when the session does not connect or when any step throws. In both cases
        /// the session is disposed before returning.
        /// </summary>
        public static ValravoPedalsHaptic Create()
        {
            var ap = new ValravoActivePedal();

            try
            {
                ap.Init("SimHub", "SimHub", "1.0.0", 2000);
                ap.Start();

                if (ap.IsConnected)
                    return new ValravoPedalsHaptic(ap);
                else
                {
                    ap.Dispose();

                    return null;
                }
            }
            catch
            {
                ap?.Dispose();

                return null;
            }
        }
    }
}
