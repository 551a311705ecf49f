/*
 * Answers queries against the state arrays: it lazily seeds axis values, tests buttons and POV
 * directions, and resets axis detection on every axis.
 */
using Newtonsoft.Json;
using TaltaZa.Extensions;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public sealed partial class ControllerState
    {
        #region Methods

        public AxisState GetAxisState(Axis axisName, double initialValue)
        {
            // The axis must be a defined enum value, since its int value is the array index.
            var axisState = AxisStates[(int)axisName];

            // Only the first call seeds CurrentValue. Later calls return the stored state and
            // ignore initialValue.
            if (!axisState.InitialValueSet)
            {
                axisState.CurrentValue = initialValue;
                axisState.InitialValueSet = true;
            }

            return axisState;
        }

        public bool IsPovPressed(POVDirectionMap POVDirectionMap)
         => PointOfViewControllersState.ItemAtIndexOrDefault(POVDirectionMap.PovId, -1).TOPovDirection().IsSet(POVDirectionMap.POVDirection);

        /// <summary>
        /// Out-of-range ButtonIds go through ItemAtIndexOrDefault instead of indexing the array
        /// directly.
        /// </summary>
        public bool IsButtonPressed(ButtonMap m) => ButtonsState.ItemAtIndexOrDefault(m.ButtonId);

        internal bool IsAxisPressed(AxisToButtonInputMap m)
        {
            return m.ThresholdReached;
        }

        internal void ResetAxisDetection()
        {
            // Resets every axis, including any unused null slots in the array.
            foreach (var axisState in AxisStates)
            {
                axisState.ResetAxisDetection();
            }
        }

        #endregion Methods
    }
}
