/*
 * Text behavior, always reported active, that shows the current media artist from
 * SystemInfosProvider. A null at any step gives an empty string, and the designer shows a fixed
 * placeholder.
 */
using GameReaderCommon;
using SimHub.Plugins.DataPlugins;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.StringText.Imp;

public class MediaArtist : StringBehaviorBase
{
    public MediaArtist() : base("Media", "Media artist", string.Empty, data =>
        PluginManager.Instance.GetPlugin<SystemInfosProvider>()?.Settings?.CurrentMedia?.Artist ?? "")
    {
    }

    public override bool IsActive(GameData data)
    {
        return true;
    }

    public override string GetDesignerText()
    {
        return "Current artist";
    }
}
