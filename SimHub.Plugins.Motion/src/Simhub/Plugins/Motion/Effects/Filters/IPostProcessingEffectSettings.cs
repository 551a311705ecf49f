using SimHub.Plugins.Motion.Effects.PostProcessing;

namespace SimHub.Plugins.Motion.Effects.Filters
{
    /// <summary>
    /// Effect settings carrying a post-processing filter applied to each scaled component (FilterPostProcessing).
    /// Written from its caller.
    /// </summary>
    public interface IPostProcessingEffectSettings
    {
        FilterBase Filter { get; }
    }
}
