// Written for the lap tracker: the start line's look that the map renderers draw; no file declared it.
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// The separator drawn across the track at the start line: its width and height in pixels and its colour.
    /// </summary>
    public class SeparatorStyle
    {
        public bool Enabled { get; set; } = true;
        public double Width { get; set; }
        public double Height { get; set; }
        public Color Color { get; set; }
    }
}
