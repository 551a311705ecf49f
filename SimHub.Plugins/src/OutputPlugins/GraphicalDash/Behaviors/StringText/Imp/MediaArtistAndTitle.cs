/*
 * Text behavior, always reported active, that joins the current media artist and title from
 * SystemInfosProvider, with an empty default.
 */
using GameReaderCommon;
using SimHub.Plugins.DataPlugins;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.StringText.Imp;

public class MediaArtistAndTitle : StringBehaviorBase
{
    public MediaArtistAndTitle() : base("Media", "Media artist and title", string.Empty, data =>
    {
        // The plugin is looked up once for each field, and a null at any step leaves that part
        // null.
        var artist = PluginManager.Instance.GetPlugin<SystemInfosProvider>()?.Settings?.CurrentMedia?.Artist;
        var title = PluginManager.Instance.GetPlugin<SystemInfosProvider>()?.Settings?.CurrentMedia?.Title;
        // With both parts present the result is "artist - title", with one present it is that part
        // alone, and with neither it is an empty string. For example, a title with no artist
        // yields just the title.
        if (!string.IsNullOrEmpty(artist) && !string.IsNullOrEmpty(title))
        {
            return $"{artist} - {title}";
        }
        else if (!string.IsNullOrEmpty(artist))
        {
            return artist;
        }
        else if (!string.IsNullOrEmpty(title))
        {
            return title;
        }

        return "";
    })
    {
    }

    public override bool IsActive(GameData data)
    {
        return true;
    }

    public override string GetDesignerText()
    {
        return "Current artist - current title";
    }
}
