/*
 * Holds a dictionary of double values keyed by MotionAxis, stored as passed to the constructor and
 * exposed through a get-only property.
 */
using SimHub.Plugins.Motion.Models;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Geometry
{
    public class AxisCapabilities
    {
        public AxisCapabilities(Dictionary<MotionAxis, double> capabilties)
        {
            this.Capabilties = capabilties;
        }

        public Dictionary<MotionAxis, double> Capabilties { get; }
    }
}
