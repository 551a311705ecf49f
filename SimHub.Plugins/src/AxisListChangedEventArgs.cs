/*
 * Event data naming an axis and carrying its RegisteredAxis, passed to AxisListChanged subscribers
 * by PluginManagerEvents.RaiseAxisListChanged.
 */
using System;

namespace SimHub.Plugins
{
    public class AxisListChangedEventArgs : EventArgs
    {
        public string AxisName { get; }
        public RegisteredAxis RegisteredAxis { get; }

        public AxisListChangedEventArgs(string axisName, RegisteredAxis registeredAxis)
        {
            this.AxisName = axisName;
            this.RegisteredAxis = registeredAxis;
        }
    }
}
