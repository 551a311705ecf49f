/*
 * Callback signature reporting a POV id, its direction flags and its pressed state.
 */
namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public delegate void POVStateChangedDelegate(int povId, POVDirection direction, bool isPressed);
}
