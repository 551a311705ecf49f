namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    /// <summary>
    /// The settings of a LED module, as the LED device managers hold them (ILedDeviceManager.LedModuleSettings).
    /// Declared by no file; only the type is written here, for the managers that are built. Its members (the
    /// LED and button profiles, colour managers, labels, driver binding; see LedModuleSettings&lt;T&gt; and
    /// LedModuleSettings_Extensions) rest on DataPlugins/RGBDriver and are written with it, in its own issue.
    /// </summary>
    public class LedModuleSettings
    {
    }
}
