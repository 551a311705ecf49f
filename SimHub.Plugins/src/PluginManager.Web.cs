// Written for the web part: the active track map that WebPlugin sends to its game data web sockets;
// no file declared it. The map is the one the persistant tracker keeps for the current track.
using SimHub.Plugins.DataPlugins.PersistantTracker;
using SimHub.Plugins.MapRenderer;

namespace SimHub.Plugins
{
    public partial class PluginManager
    {
        /// <summary>
        /// The current track's map layout; null when no map is known.
        /// </summary>
        public IMapLayoutRecord GetSimHubActiveMapLayoutRecord()
        {
            return PersistantTrackerPlugin.GetMap();
        }

        public byte[] GetBytesFromMapLayout(IMapLayoutRecord mapLayout)
        {
            return mapLayout?.GetBytes();
        }
    }
}
