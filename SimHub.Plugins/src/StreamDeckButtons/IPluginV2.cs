namespace SimHub.Plugins
{
    /// <summary>
    /// A plugin of the second plugin generation; the Stream Deck plugin's interface extends it.
    /// </summary>
    public interface IPluginV2 : IPlugin
    {
    }
}
