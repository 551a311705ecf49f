/*
 * Connects Valravo pedals through their haptic manager and listens to its events, so the settings
 * track which pedals are present and the device positions stay current. Only internal blocking is
 * allowed, so GetForcedBlockingMode always yields Native.
 */
using LanleLio;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;

/// <summary>
/// Provider for the Valravo pedals: frequency 2 to 100 Hz, no reversing, no serial choice and no
/// external-axis blocking.
/// </summary>
public class ValravoPedalsWithFrequencyChannelsSettingsProvider : MotorsWithFrequencyChannelsSettingsProvider<
    ValravoPedalsHapticSettings>
{
    public override bool CanReverse => false;
    public override bool DisplaySerial => false;
    public override bool ShowNativeSupportWarning => false;

    public override string InformationBanner =>
        "Please start Valravo Tuner and activate your pedals (DON'T MINIMIZE THE TUNER WINDOW !)";

    public override FrequencyRange HardwareFrequencyRange()
    {
        return new FrequencyRange(2, 100, true);
    }

    public override bool CanBlockWithExternalAxis => false;

    protected override IUSBGenericManagerSerial<MotorStates> CreateManager()
    {
        var res = new ValravoPedalsHapticManager();
        // The handlers are attached to each new manager, so a manager rebuilt after Stop gets its
        // own.
        res.OnConnect += Res_OnConnect;
        res.OnUpdate += Res_OnUpdate;

        return res;
    }

    private void Res_OnUpdate(object sender, ValravoPedalsHaptic e)
    {
        // Runs on each device update; a null device is ignored.
        e?.UpdatePositions();
    }

    private void Res_OnConnect(object sender, ValravoPedalsHaptic e)
    {
        // Fetched once, because each read of PedalsSettings re-binds it; indices 0 to 2 match the
        // default order Clutch, Brake, Throttle.
        var pedalsSettings = PedalsSettings;
        pedalsSettings.GetPedalsSettings(0).AxisAvailable = e.ClutchConnected;
        pedalsSettings.GetPedalsSettings(1).AxisAvailable = e.BrakeConnected;
        pedalsSettings.GetPedalsSettings(2).AxisAvailable = e.ThrottleConnected;
    }
}
