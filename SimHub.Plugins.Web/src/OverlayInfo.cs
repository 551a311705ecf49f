// Written for the web part: an icon of the truck map overlays (web\maps\tsmap-ets2\Overlays.json)
// that WebPlugin.processMaps merges; no file declared it.
namespace SimHub.Plugins.Web
{
    public class OverlayInfo
    {
        public string Name { get; set; }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
