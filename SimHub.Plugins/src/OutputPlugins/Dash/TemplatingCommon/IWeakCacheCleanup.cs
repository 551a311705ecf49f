/*
 * Exposes a single parameterless void Cleanup call for implementers to define.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public interface IWeakCacheCleanup
    {
        void Cleanup();
    }
}
