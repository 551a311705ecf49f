using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Dash;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver
{
    /// <summary>
    /// Exemple plugin
    /// </summary>
    public class RGBMatrixDriverTestPlugin
    {
        RGBMatrixDriver ledsDriver;

        /// <summary>
        /// Name of the icon diplayed by Windows Explorer
        /// </summary>
        public string IconName { get { return "Usb"; } }
        /// <summary>
        /// Alternative to IconName based on a single pixel picture, ignore IconName and hold way more colors
        /// </summary>
        public System.Windows.Media.ImageSource PictureIcon => TaltaZa.Extensions.Images.ToIcon(SimHub.Plugins.Resources.PluginIcons.arduino_png);

        /// <summary>
        /// The plugin manager instance.
        /// </summary>
        public PluginManager PluginManager { get; set; }

        public int Priority
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Called at normal frequency (at the rate defined in SimHub options) while data updates are available
        /// </summary>
        /// <param name="pluginManager"></param>
        /// <param name="data"></param>
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            // Only the first 64 colours reach the matrix display, so any extra colours from the
            // driver are dropped. Throws if Init has not run first or the serial dash plugin is
            // missing.
            pluginManager.GetPlugin<SerialDashPlugin>().MatrixContent = ledsDriver.GetResult().Take(64).ToList();
        }

        public void End(PluginManager pluginManager)
        {
            // Persists settings on shutdown; relies on Init having created the driver.
            ledsDriver.SaveSettings();
        }

        /// <summary>
        /// Called once after plugins startup
        /// Plugins are rebuilt at game change
        /// </summary>
        /// <param name="pluginManager"></param>
        public void Init(PluginManager pluginManager)
        {

            // Settings are kept in this file name, and End saves them back to it, so changing it
            // leaves earlier saved settings behind.
            ledsDriver = new RGBMatrixDriver("TestLedsDriver.json", true);

        }

        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            // The panel comes from the driver created in Init, so this must be called after Init.
            return ledsDriver.SettingsControl;
        }
    }
}
