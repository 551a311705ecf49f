/*
 * Lets a plugin report the joystick devices it exposes.
 */
using ACToolsUtilities;
using System.Collections.Generic;

namespace SimHub.Plugins.InputPlugins
{
    public interface IJoystickPlugin
    {
        IEnumerable<JoystickDevice> GetDevices();
    }
}
