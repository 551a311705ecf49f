/*
 * Passes the pitch and roll of each motion state through separate PidController instances, along
 * with the previous filtered value, and copies the other fields. Calls must follow time order
 * because each result feeds the next.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Transitions
{
    internal class PIDMotionStateFilter
    {
        public PidController PitchPID { get; }
        public PidController RollPID { get; }

        private IMotionState last = new MotionState();

        public PIDMotionStateFilter(double Kp, double Ki, double Kd, double N)
        {
            PitchPID = new PidController(Kp, Ki, Kd, -25, 25);
            RollPID = new PidController(Kp, Ki, Kd, -25, 25);
        }

        public IMotionState Filter(IMotionState current, float timeDelta)
        {
            var result = new MotionState(current);
            result.PitchDegrees = (float)PitchPID.ControlVariable(current.PitchDegrees, last.PitchDegrees, timeDelta);
            result.RollDegrees = (float)RollPID.ControlVariable(current.RollDegrees, last.RollDegrees, timeDelta);
            // The filtered state, not the raw input, becomes the previous value for the next call.
            last = result;
            return result;
        }
    }
}
