/*
 * Groups five fan outputs as get-only instances created with the settings, and exposes them as one
 * sequence so callers can treat them alike. Init walks that sequence and initialises each output
 * in the listed order. The sequence is skipped by Json.NET, so the outputs are not written a
 * second time beside their named properties.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs;
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    [AddINotifyPropertyChangedInterface]
    public class OutputSettings : IWindOutput
    {
        public ArduinoOutput ArduinoOutput { get; } = new ArduinoOutput();
        public HRSFanOutput HRSFanOutput { get; } = new HRSFanOutput();
        public SymProjectsFanOutput SymProjectsFanOutput { get; } = new SymProjectsFanOutput();
        public RaceSolutionsFanOutputs RaceSolutionsFanOutput { get; } = new RaceSolutionsFanOutputs();
        public ThreeDRapFeelingUpgradeUSBOutputs ThreeDRapFeelingUpgradeUSBOutputs { get; } = new ThreeDRapFeelingUpgradeUSBOutputs();
        [JsonIgnore]
        public IEnumerable<OutputBase> Outputs
        {
            // An iterator that builds no list: each enumeration yields the current five instances
            // again in this fixed order.
            get
            {
                yield return ArduinoOutput;
                yield return HRSFanOutput;
                yield return SymProjectsFanOutput;
                yield return RaceSolutionsFanOutput;
                yield return ThreeDRapFeelingUpgradeUSBOutputs;
            }
        }
        public void Init()
        {
            foreach (var output in Outputs) output.Init();
        }
    }
}
