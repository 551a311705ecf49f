/*
 * LED module settings tied to a BitmapDisplayLedsManager driver. Both constructors pass their
 * arguments unchanged to the base settings class, so all behavior comes from there.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Drawing;
using System.Windows;
using static SimHub.Plugins.DataPlugins.RGBDriver.RGBControlSettings;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    internal class GenericScreenThroughLedModuleSettings : LedModuleSettings<BitmapDisplayLedsManager>
    {
        public GenericScreenThroughLedModuleSettings(string deviceName, int ledCount, int buttonsCount, int encodersCount, Color[] defaultButtonsColor, Color[] defaultEncodersColor, BitmapDisplayLedsManager ledDriver = null, int? rawLedcount = null) : base(deviceName, ledCount, buttonsCount, encodersCount, defaultButtonsColor, defaultEncodersColor, ledDriver, rawLedcount)
        {
        }

        public GenericScreenThroughLedModuleSettings(LedModuleOptions options) : base(options)
        {
        }
    }
}
