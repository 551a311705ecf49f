// Written for SimHub.Plugins: the style of a key face (ButtonRenderer.IconStyle) that the button editors copy,
// paste (as JSON) and clone; the editors set no member of it, so it holds none.
namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public class IconStyle
    {
    }
}
