/*
 * Frame timing: step and elapsed time in milliseconds, the step in seconds, and a clamped step.
 */
namespace SimHub.Plugins.Motion.Contracts
{
    public interface ITimeData
    {
        double DtMs { get; }
        double TimeMs { get; }
        double DtSeconds { get; }
        double ClampedDtSeconds { get; }
    }
}
