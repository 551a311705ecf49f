namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public interface IWeakCacheCleanup
    {
        void Cleanup();
    }
}
