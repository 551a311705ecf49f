/*
 * Motors output manager variant reporting Motors mode and a null default settings key; both
 * overrides are JSON-ignored, so neither is serialized.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    using Newtonsoft.Json;
    using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

    internal class BasicMotorsDeviceOutputManager : MotorsWithFrequencyOutputManager
    {
        [JsonIgnore]
        public override OutputMode OutputMode => OutputMode.Motors;

        [JsonIgnore]
        public override string DefaultSettingsKey => null;
    }
}
