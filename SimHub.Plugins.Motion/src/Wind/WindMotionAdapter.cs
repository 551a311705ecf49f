/*
 * Adapts the wind effect base for motion: it uses motion wind settings, sends to no devices,
 * closes none, and hides the enable toggle.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItWind.Device;
using SimHub.Plugins.DataPlugins.ShakeItWind;
using SimHub.WitMotion;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Wind {
    public class WindMotionAdapter : WindBase {
        [JsonIgnore] public WindDevice WindDevice { get; }

        public WindMotionAdapter() {
            Settings = new MotionWindSettingsBase();
        }

        protected override void SendToDevices() { }
        protected override void CloseDevices() { }
        public override bool ShowEnableToggle => false;

    }

}
