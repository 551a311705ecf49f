/*
 * Callback signature reporting a button id and whether it is now pressed.
 */
namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public delegate void ButtonStateChangedDelegate(int buttonId, bool isPressed);
}
