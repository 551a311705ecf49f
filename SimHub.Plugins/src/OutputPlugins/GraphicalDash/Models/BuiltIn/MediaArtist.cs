/*
 * Shows the artist of the media now playing, read from the SystemInfosProvider plugin's settings
 * instead of the status data passed in.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class MediaArtist : Base.StringTextBase
    {
        public MediaArtist()
        {
            // Cleared because the value comes from the media info, not from the game status data.
            this.GameDependant = false;
        }

        [JsonIgnore]
        [Browsable(false)]
        public override string DesignerText => "My playing media artist";

        [JsonIgnore]
        [Browsable(false)]
        public override string Category => "Media informations";

        public override string GetValue(GameReaderCommon.StatusDataBase newdata)
        {
            var info_plugin = PluginManager.Instance.GetPlugin<DataPlugins.SystemInfosProvider>();

            // A missing plugin, settings or current media at any step gives null.
            return info_plugin?.Settings?.CurrentMedia?.Artist;
        }

        [Browsable(false)] public override string ComponentTypeName => "Media Artist";
    }
}
