/*
 * Limiter with a soft-bounds switch, its range, and a visibility flag.
 */
namespace SimHub.Plugins.Motion.Contracts;

public interface ISoftLimitSettings : IEffectLimiter
{
    bool SoftBounds { get; set; }

    double SoftBoundRange { get; set; }

    bool ShowSoftLimitSettings { get; }
}
