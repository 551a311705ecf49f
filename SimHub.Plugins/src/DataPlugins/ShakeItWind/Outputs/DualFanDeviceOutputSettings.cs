/*
 * Holds the list of known two-fan devices in an observable collection, so bound views update when
 * devices are added.
 */
using System.Collections.ObjectModel;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class DualFanDeviceOutputSettings
    {
        public ObservableCollection<DualFanDeviceOutputBase> Devices { get; } =
            new ObservableCollection<DualFanDeviceOutputBase>();
    }
}
