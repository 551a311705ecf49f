/*
 * Adds three run-control button actions for a dashboard window, stop, start and toggle, each
 * raising its own event when pressed. GetDynamicActions only passes through the inherited actions.
 * The three run-control actions are reached only through GetFixedDynamicActions or their
 * properties. DashMonitorDevice subscribes to the three events and decides what opening or closing
 * means.
 */
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice
{
    public class DashMonitorBindingParameters : IntegralActionBindingParameters
    {
        public DashMonitorBindingParameters()
        {
            // Each action ignores its callback arguments and raises its event with this instance
            // as sender. Nothing happens when no handler is attached.
            ActionStartDash = new DynamicButtonAction(
                "StartDash",
                (a, b) => StartDashTriggered?.Invoke(this, new EventArgs()));

            ActionStopDash = new DynamicButtonAction(
                "StopDash",
                (a, b) => StopDashTriggered?.Invoke(this, new EventArgs()));

            ActionToggleRunDash = new DynamicButtonAction(
                "ToggleDash",
                (a, b) => ToggleRunDashTriggered?.Invoke(this, new EventArgs()));
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicActions()
        {
            foreach (var base_action in base.GetDynamicActions())
            {
                yield return base_action;
            }
        }

        /// <summary>
        /// Yields the stop, start and toggle actions, in that order, and the same instances on
        /// every call.
        /// </summary>
        public IEnumerable<DynamicButtonAction> GetFixedDynamicActions()
        {
            yield return ActionStopDash;
            yield return ActionStartDash;
            yield return ActionToggleRunDash;
        }

        public event EventHandler StartDashTriggered;

        public event EventHandler StopDashTriggered;

        public event EventHandler ToggleRunDashTriggered;

        public DynamicButtonAction ActionStartDash { get; }
        public DynamicButtonAction ActionStopDash { get; }
        
        public DynamicButtonAction ActionToggleRunDash { get; }
    }
}
