/*
 * Maps each device state to a fixed label and brush for status display, using one shared table
 * built once for all callers.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Simhub.Plugins.Motion.Settings
{
    public static class MotionDeviceStateDisplay
    {
        /// <summary>
        /// Orange marks transitional states, green the two connected ones, and red stopped or
        /// faulted ones. Calibrating and GoingToCalibration share one label, so the UI cannot tell
        /// them apart.
        /// </summary>
        private static readonly Dictionary<MotionDeviceState, StateDisplay> _map =
      new Dictionary<MotionDeviceState, StateDisplay>()
      {
            {MotionDeviceState.Active, new StateDisplay("Connected", Brushes.Green )},
            {MotionDeviceState.Suspended, new StateDisplay("Suspended", Brushes.Orange)},
            {MotionDeviceState.Starting, new StateDisplay("Starting", Brushes.Orange)},
            {MotionDeviceState.GoingToIdle, new StateDisplay("Switching to idle mode", Brushes.Orange)},
            {MotionDeviceState.Idle, new StateDisplay("Connected (Idle)", Brushes.Green)},
            {MotionDeviceState.Cooldown, new StateDisplay("Start cooldown", Brushes.Orange)},
            {MotionDeviceState.EStop, new StateDisplay("Emergency stop", Brushes.Red)},
            {MotionDeviceState.Stopping, new StateDisplay("Stopping", Brushes.Red)},
            {MotionDeviceState.Disabled, new StateDisplay("Disabled", Brushes.Red)},
            {MotionDeviceState.Failure, new StateDisplay("Failure", Brushes.Red)},
            {MotionDeviceState.NotFound, new StateDisplay("Device not found", Brushes.Red)},
            {MotionDeviceState.NotConfigured, new StateDisplay("Not configured", Brushes.Red)},
            {MotionDeviceState.Calibrating, new StateDisplay("Sensor calibration", Brushes.Orange)},
            {MotionDeviceState.GoingToCalibration, new StateDisplay("Sensor calibration", Brushes.Orange)},
      };

        /// <summary>
        /// A state missing from the table gets a gray Unknown entry, built anew on each call,
        /// instead of an exception. Listed states return the same shared instance every time.
        /// </summary>
        public static StateDisplay Get(MotionDeviceState state)
        {
            if(_map.TryGetValue(state, out StateDisplay value))
                return value;
            return new StateDisplay("Unknown", Brushes.Gray);
        }
    }
}
