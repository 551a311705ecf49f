/*
 * Two display modes, tied to game connection or always shown; GameConnected is the default 0.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum AutoMode
    {
        GameConnected,
        AlwaysShown
    }
}
