/*
 * Presents a list of sub-devices as one device. Lifecycle calls, settings, button actions and
 * setting controls are forwarded to each sub-device in list order, and their states are folded
 * into a single value. Data updates handle primary sub-devices first and flag secondaries whose
 * primaries are not all connected. Settings are stored as one object keyed by each sub-device's
 * CompositeCode.
 */
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using SerialDash;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SimHub.Plugins.Devices;

public class CompositeDeviceInstance : DeviceInstance
{
    private List<CompositableDeviceInstance> _Devices;

    public override void Init(PluginManager instance)
    {
        // Sub-devices run before the composite's own base call here, and DataFrameDone and
        // EndExtensions follow the same order.
        foreach (var device in Devices)
        {
            device.Init(instance);
        }

        base.Init(instance);
    }


    public override USBRequest? GetDetectionDescriptor()
    {
        // Skips the composite, which GetInstances yields first. It returns the first non-null
        // descriptor from the sub-devices in list order, or null if there is none.
        return GetInstances()
            .Where(instance => instance != this)
            .Select(instance => instance.GetDetectionDescriptor())
            .Where(descriptor => descriptor != null)
            .FirstOrDefault();
    }


    public override void DataFrameDone(PluginManager pluginManager)
    {
        foreach (var device in Devices)
        {
            device.DataFrameDone(pluginManager);
        }

        base.DataFrameDone(pluginManager);
    }

    public override IEnumerable<DeviceInstance> GetInstances()
    {
        yield return this;
        foreach (var device in Devices)
        {
            yield return device;
        }
    }

    public override DeviceDescriptor? DeviceDescriptor => base.DeviceDescriptor;

    public override void EndExtensions(PluginManager pluginManager)
    {
        foreach (var device in Devices)
        {
            device.EndExtensions(pluginManager);
        }

        base.EndExtensions(pluginManager);
    }

    public List<CompositableDeviceInstance> Devices
    {
        get => _Devices;
        set
        {
            // Equality is by reference, so assigning the same list object raises no notification.
            if (Equals(_Devices, value)) return;
            _Devices = value;
            NotifyPropertyChanged(nameof(Devices));
        }
    }

    public override string? CustomName => base.CustomName;

    public override string? AutomaticName => null;

    public CompositeDeviceInstance(params CompositableDeviceInstance[] devices)
    {
        foreach (CompositableDeviceInstance device in devices)
        {
            // Each sub-device will then report this composite as its RootInstance.
            device.SetRootInstance(this);
        }

        Devices = devices.ToList();
    }

    public override void DataUpdate(PluginManager pluginManager, ref GameData data)
    {
        // This counts the distinct IsPrimary values: 0 for an empty list, 1 when all sub-devices
        // agree, and 2 when primaries and secondaries are mixed.
        int count = Devices.Select(i => i.IsPrimary).Distinct().Count();

        bool isValid = count <= 1;

        // When there is no mix, every sub-device is updated directly without UpdateSubDevice, so
        // state changes are not logged on this path.
        if (isValid)
        {
            foreach (CompositableDeviceInstance device in Devices)
            {
                device.DataUpdate(pluginManager, ref data);
            }

            return;
        }

        IEnumerable<CompositableDeviceInstance> primaries = Devices.Where(i => i.IsPrimary);
        IEnumerable<CompositableDeviceInstance> secondaries = Devices.Where(i => !i.IsPrimary);

        // Turns false once any primary is not Connected after its own update. Primaries are
        // updated before secondaries so that this value is known in time.
        bool PrimariesConnected = true;

        foreach (CompositableDeviceInstance instance in primaries)
        {
            UpdateSubDevice(instance, pluginManager, ref data);

            PrimariesConnected = PrimariesConnected && instance.GetDeviceState() == DeviceState.Connected;
        }

        foreach (CompositableDeviceInstance instance in secondaries)
        {
            // Example: with one primary Scanning, a Connected secondary takes this branch and has
            // its flag cleared. A Scanning secondary goes to the else branch, where
            // PrimariesConnected is false, so its flag becomes true. Secondaries are updated in
            // both cases.
            if (PrimariesConnected || instance.GetDeviceState() == DeviceState.Connected)
            {
                instance.PrimaryDeviceMissing = false;
                UpdateSubDevice(instance, pluginManager, ref data);
            }
            else
            {
                instance.PrimaryDeviceMissing = !PrimariesConnected;
                UpdateSubDevice(instance, pluginManager, ref data);
            }
        }
    }

    private void UpdateSubDevice(CompositableDeviceInstance instance, PluginManager pluginManager, ref GameData data)
    {
        // Logs only transitions; a change from Connected to Scanning is reported as a lost device.
        DeviceState previousState = instance.GetDeviceState();

        instance.DataUpdate(pluginManager, ref data);

        DeviceState newState = instance.GetDeviceState();

        if (previousState != newState)
        {
            if (previousState == DeviceState.Connected && newState == DeviceState.Scanning)
            {
                Logging.Current.Info(
                    $"Device lost : {RootInstance.MainDisplayName} - {instance.CompositeLabel} : {newState}");
            }
            else
            {
                Logging.Current.Info(
                    $"Device Status changed : {RootInstance.MainDisplayName} - {instance.CompositeLabel} : {newState}");
            }
        }
    }

    public override bool Enabled => base.Enabled;

    public override bool Suspended => base.Suspended;

    public override bool SuspendWhenMonitorIsOff => base.SuspendWhenMonitorIsOff;

    public override void End()
    {
        // Ends the sub-devices in parallel on thread-pool tasks and blocks until all of them
        // finish. Each device's exception is logged, so one failure does not stop the others.
        Task.WaitAll(Devices.Select(device =>
            Task.Run(() =>
            {
                try
                {
                    device.EndExtensions(PluginManager.Instance);
                    device.End();
                }
                catch (Exception ex)
                {
                    Logging.Current.Error(ex.ToString());
                }
            })
        ).ToArray());
    }

    public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
    {
        foreach (CompositableDeviceInstance instance in Devices)
        {
            foreach (DynamicButtonAction action in instance.GetDynamicButtonActions())
            {
                yield return action;
            }
        }
    }

    internal override void SerialPortCanBeScanned(object sender, SerialDashController.ScanArgs e)
    {
        foreach (CompositableDeviceInstance instance in Devices)
        {
            instance.SerialPortCanBeScanned(sender, e);
        }
    }


    public override JToken? GetSettings(bool forTemplate, bool forDefaultSettings)
    {
        // Sub-devices that return null are left out. Two sub-devices sharing a CompositeCode would
        // make Add throw.
        Dictionary<string, JToken?> result = new();
        foreach (CompositableDeviceInstance device in Devices)
        {
            JToken? settings = device.GetSettings(forTemplate, forDefaultSettings);
            if (settings is null)
                continue;
            result.Add(device.CompositeCode, settings);
        }

        return JToken.FromObject(result);
    }

    public override void SetSettings(JToken settings, bool isDefault)
    {
        Dictionary<string, JToken?>? dictionary = settings.ToObject<Dictionary<string, JToken?>>();
        foreach (CompositableDeviceInstance device in Devices)
        {
            // A sub-device with no entry under its code has its defaults loaded instead.
            if (dictionary.ContainsKey(device.CompositeCode))
                device.SetSettings(dictionary[device.CompositeCode], isDefault);
            else
                device.LoadDefaultSettings();
        }
    }

    public override DeviceState GetDeviceState()
    {
        // The query is re-run for each test. Examples: Connected plus Scanning gives
        // PartiallyConnected, and mixed states with nothing Connected give Scanning. An empty list
        // gives Connected, because All is true when there are no elements.
        IEnumerable<DeviceState> values = Devices.Select(i => i.GetDeviceState());
        if (values.All(i => i == DeviceState.Connected))
            return DeviceState.Connected;
        if (values.All(i => i == DeviceState.Scanning))
            return DeviceState.Scanning;
        if (values.Any(i => i == DeviceState.Connected))
            return DeviceState.PartiallyConnected;
        return DeviceState.Scanning;
    }

    public override IEnumerable<DeviceSettingControl> GetSettingsControls()
    {
        foreach (CompositableDeviceInstance instance in Devices)
        {
            foreach (DeviceSettingControl control in instance.GetSettingsControls())
            {
                yield return control;
            }
        }
    }

    public override void LoadDefaultSettings()
    {
        foreach (CompositableDeviceInstance instance in Devices)
        {
            instance.LoadDefaultSettings();
        }
    }
}
