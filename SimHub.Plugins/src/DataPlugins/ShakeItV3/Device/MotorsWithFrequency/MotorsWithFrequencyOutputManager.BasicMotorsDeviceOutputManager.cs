/*
 * The plain motors variant of the frequency output manager. It reports the Motors output mode and
 * has no default settings key.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    internal class BasicMotorsDeviceOutputManager : MotorsWithFrequencyOutputManager
    {
        [JsonIgnore]
        public override OutputMode OutputMode => OutputMode.Motors;

        [JsonIgnore]
        public override string DefaultSettingsKey => null;
    }
}
