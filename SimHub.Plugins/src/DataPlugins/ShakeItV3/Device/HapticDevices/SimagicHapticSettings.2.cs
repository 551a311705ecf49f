using System.Runtime.CompilerServices;
using System.Windows.Controls;
using SimHub.BitmapDisplay.AlnoNor;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.Devices;
using XceedWpfControl = Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;

/// <summary>
/// Settings stores that keep Simagic and Valravo pedal settings apart, even though both hold the
/// same PedalSettings.
/// </summary>
public class SimagicHapticSettings : DefaultHapticsSettings<PedalSettings>
{

}

public class ValravoPedalsHapticSettings : DefaultHapticsSettings<PedalSettings>
{

}
