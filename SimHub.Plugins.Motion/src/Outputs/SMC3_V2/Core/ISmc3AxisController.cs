/*
 * Declares one axis-indexed surface for SMC3 controllers. Targets are set per axis or as an array,
 * then written with WriteTargets. Settings are read per global motor and applied through
 * ApplyPendingSettings, and feedback comes from FeedbackReceived or GetMotorFeedback.
 */
using System;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2.Core
{
    /// <summary>
    /// Abstracts single- and multi-board SMC3 controllers behind one axis-oriented control surface.
    /// </summary>
    public interface ISmc3AxisController : IDisposable
    {
        int AxisCount { get; }
        event EventHandler<Smc3FeedbackEventArgs> FeedbackReceived;

        bool RequestPositionFeedback { get; set; }

        Smc3MotorFeedback GetMotorFeedback(int axis);
        void Apply();
        void SetAllSettings(Smc3MotorSettings settings);
        /// <summary>
        /// Takes a global motor number, not an axis index like GetMotorFeedback.
        /// </summary>
        Smc3MotorSettings GetSettings(int globalMotor);
        void ApplyPendingSettings();
        void SendRaw(string packet);
        void KeepAlive();
        void LogExternalEvent(string v, string message);
        void SetTargetRelative(int axis, double relativeValue);
        void SetTargetsRelative(double[] values);
        void WriteTargets();
    }
}
