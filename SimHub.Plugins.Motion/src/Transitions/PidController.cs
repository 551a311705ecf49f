using System;

namespace SimHub.Plugins.Motion.Transitions
{
    /// <summary>
    /// Proportional-integral-derivative controller whose output is kept within [OutputMin, OutputMax].
    /// Written from its caller (PIDMotionStateFilter: one per filtered axis).
    /// </summary>
    public class PidController
    {
        private double integral;
        private double lastError;
        private bool hasLastError;

        public PidController(double kp, double ki, double kd, double outputMin, double outputMax)
        {
            Kp = kp;
            Ki = ki;
            Kd = kd;
            OutputMin = outputMin;
            OutputMax = outputMax;
        }

        public double Kp { get; }
        public double Ki { get; }
        public double Kd { get; }
        public double OutputMin { get; }
        public double OutputMax { get; }

        /// <summary>
        /// The output for the error between the set point and the process variable after timeDelta seconds; the integral
        /// stops growing while the output is at a bound, and a zero timeDelta adds no integral nor derivative.
        /// </summary>
        public double ControlVariable(double setPoint, double processVariable, double timeDelta)
        {
            double error = setPoint - processVariable;
            double derivative = timeDelta > 0 && hasLastError ? (error - lastError) / timeDelta : 0;
            double newIntegral = integral + (timeDelta > 0 ? error * timeDelta : 0);
            double output = Kp * error + Ki * newIntegral + Kd * derivative;
            double clamped = Math.Max(OutputMin, Math.Min(OutputMax, output));
            if (clamped == output) integral = newIntegral;
            lastError = error;
            hasLastError = true;
            return clamped;
        }
    }
}
