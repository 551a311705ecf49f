namespace SimHub.Plugins.Motion.Contracts;

/// <summary>
/// Marks the effects and effect settings that limit an effect's output range (soft bounds,
/// dynamic range compression).
/// </summary>
public interface IEffectLimiter
{
}
