namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    /// <summary>
    /// LED and button settings of the Bravitia wheel (GT/Formula), loaded from the given LED and button files.
    /// No file in the repo shows which LED manager drives this wheel, so no device driver is attached:
    /// the settings are edited and saved, and nothing is sent.
    /// </summary>
    public class BravitiaLedModuleSettings : LedModuleSettings
    {
        public BravitiaLedModuleSettings(string filename, string buttonsFileName, string deviceName) : base(filename, buttonsFileName, deviceName, null, -1, -1, -1, null, null)
        {
        }
    }
}
