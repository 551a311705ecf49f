/*
 * Two small contracts: an enable switch that can produce a PluginMessage, and an output that has
 * an Init call.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    public interface IWindActivation
    {

        bool IsEnabled { get; set; }

        PluginMessage GetMessage();
    }
    public interface IWindOutput
    {
        void Init();
    }
}
