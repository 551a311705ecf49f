/*
 * Wind settings for motion that always turn on filtering by game family.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItWind.Device;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;

namespace SimHub.Plugins.Motion.Wind {

    public class MotionWindSettingsBase : WindSettingsBase {
        public override bool FilterByGameFamily => true;
    }
}
