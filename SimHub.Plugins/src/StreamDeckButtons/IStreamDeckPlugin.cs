/*
 * A plugin that registers a button instance for a host id and edit flag and returns a button host;
 * unregistering takes the same instance, host id and flag.
 */
using SimHub.Plugins.StreamDeckButtons.Models;

namespace SimHub.Plugins.StreamDeckButtons
{
    public interface IStreamDeckPlugin : IPluginV2
    {
        StreamDeckButtonHost RegisterButton(IStreamDeckButtonHostInterface source, StreamDeckButtonInstance buttonInstance, string hostUniqueId, bool edit);
        
        void UnRegisterButton(StreamDeckButtonInstance buttonInstance, string hostUniqueId, bool edit);
    }
}
