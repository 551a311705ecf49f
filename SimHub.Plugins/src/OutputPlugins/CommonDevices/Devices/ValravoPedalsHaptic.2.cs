/*
 * Wraps an active pedal API object as a haptic driver. Motors turns three motor slots into
 * throttle, brake and clutch vibration, and UpdatePositions copies the three pedal positions into
 * AxisStates. Create is the entry point: it starts the API and returns a wrapper only when a
 * connection exists. IsConnected is set to true in the constructor, cleared by session or
 * device-info events, and refreshed on each Motors call.
 */
using LanleLio;
using LanleLio.Interfaces;
using ScapNative;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    /// <summary>
    /// Wraps a Valravo active pedal set as a haptic motor device that also reports pedal
    /// positions.
    /// </summary>
    public class ValravoPedalsHaptic : LanleLio.Base.DriverBase, IAxisStatesDevice
    {
        /// <summary>
        /// Holds the pedal API object; the wrapper owns it and disposes it in Dispose.
        /// </summary>
        private ValravoActivePedal ap;

        /// <summary>
        /// Sends vibration only to pedals that report being present. Slot 2 goes to the throttle,
        /// slot 1 to the brake and slot 0 to the clutch. Gain is multiplied by 20, so a gain of 0.5
        /// is sent as 10, together with that slot's frequency.
        /// </summary>
        public bool Motors(MotorStates states, bool force)
        {
            if (ap.ThrottlePresent)
            {
                ap.SetThrottle(states.States.ItemAtIndexOrDefault(2).Gain * 20, states.States.ItemAtIndexOrDefault(2).Frequency);
            }
            if (ap.BrakePresent)
            {
                ap.SetBrake(states.States.ItemAtIndexOrDefault(1).Gain * 20, states.States.ItemAtIndexOrDefault(1).Frequency);
            }
            if (ap.ClutchPresent)
            {
                ap.SetClutch(states.States.ItemAtIndexOrDefault(0).Gain * 20, states.States.ItemAtIndexOrDefault(0).Frequency);
            }
            // Connection status is refreshed from the API on every call, and this is how it
            // returns to true after an event has cleared it; Motors itself returns true
            // regardless.
            IsConnected = ap.IsConnected;
            return true;
        }
        /// <summary>
        /// One fixed array of three entries that UpdatePositions overwrites in place, so a caller
        /// holding the reference sees later values.
        /// </summary>
        public double[] AxisStates { get; }= new double[3];

        /// <summary>
        /// Nothing in Motors refreshes positions, so this must be called to update them. The order
        /// clutch, brake, throttle matches motor slots 0, 1 and 2.
        /// </summary>
        public void UpdatePositions()
        {
            AxisStates[0] = ap.ClutchPosition;
            AxisStates[1] = ap.BrakePosition;
            AxisStates[2] = ap.ThrottlePosition;
        }

        /// <summary>
        /// Starts out connected because Create only builds the wrapper after the API reports a
        /// connection. Either event sets the flag to false until the next Motors call reads the API
        /// state again.
        /// </summary>
        public ValravoPedalsHaptic(ValravoActivePedal ap)
        {
            this.ap = ap;
            IsConnected = true;
            ap.SessionLost += (s, reason) => IsConnected = false;
            ap.DevicesInfoChanged += (s, reason) => IsConnected = false;
        }
        /// <summary>
        /// These presence flags fall back to false when ap is null rather than throwing.
        /// </summary>
        public bool ClutchConnected => ap?.ClutchPresent ?? false;
        public bool BrakeConnected => ap?.BrakePresent ?? false;
        public bool ThrottleConnected => ap?.ThrottlePresent ?? false;

        /// <summary>
        /// Clears nothing: vibration stops only when Motors sends new values.
        /// </summary>
        public void Clear()
        {            
        }

        public void Dispose()
        {
            ap?.Dispose();
        }

        /// <summary>
        /// Returns null both when no pedals are connected and when Init or Start throws. In either
        /// case the API object is disposed before returning, so no half-started instance is left
        /// behind.
        /// </summary>
        public static ValravoPedalsHaptic Create()
        {
            ValravoActivePedal ap = new ValravoActivePedal();
            try
            {
                // The four arguments are passed to the API as given.
                ap.Init("SimHub", "SimHub", "1.0.0", 2000);
                ap.Start();                
                
                if (ap.IsConnected)
                {
                    return new ValravoPedalsHaptic(ap);
                }

                ap.Dispose();
                return null;                
            }
            catch
            {
                ap?.Dispose();
                return null;
            }
        }
    }
}
