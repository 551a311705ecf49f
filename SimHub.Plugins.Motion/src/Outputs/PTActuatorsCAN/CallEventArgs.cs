/*
 * Event payload describing one method call: its name, its named input values, its return value and
 * its named out arguments, all settable after construction.
 */
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN
{
    public class CallEventArgs : EventArgs
    {
        public string MethodName { get; set; }
        public Dictionary<string, object> InputParameters { get; set; }
        public object ReturnValue { get; set; }
        public Dictionary<string, object> OutArguments { get; set; }

        public CallEventArgs()
        {
        }
    }
}
