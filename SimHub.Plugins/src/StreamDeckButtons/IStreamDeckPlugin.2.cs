/*
 * Plugin contract that registers a button instance with its host interface under a host id and
 * edit flag, returning a StreamDeckButtonHost, and unregisters it by instance, id and flag.
 */
using SimHub.Plugins.StreamDeckButtons.Models;

namespace SimHub.Plugins.StreamDeckButtons
{
    public interface IStreamDeckPlugin: IPluginV2, IPlugin, ICorePlugin, IReusable, IDataPlugin
    {
        StreamDeckButtonHost RegisterButton(IStreamDeckButtonHostInterface source, StreamDeckButtonInstance buttonInstance, string hostUniqueId, bool edit);

        void UnRegisterButton(StreamDeckButtonInstance buttonInstance, string hostUniqueId, bool edit);
    }
}
