/*
 * A sample extension that keeps one string setting, exposes it as a plugin property and lets a
 * button action overwrite it. Settings must exist, through LoadDefaultSettings or SetSettings,
 * before GetSettings, CreateSettingControl, GetDynamicButtonActions or Init run, since each of
 * them reads the settings object. Init and End attach and detach the property under the same key,
 * built from the linked device's descriptor name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Devices.DeviceExtensions;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

namespace SimHub.Plugins.Devices.DevicesExtensionsDummy;

internal class DummyDeviceExtension : DeviceExtension
{
    private DummyExtensionSettings settings;

    public override string ExtentionTabTitle => "Test extension";

    public override void DataUpdate(PluginManager pluginManager, ref GameData data)
    {
    }

    public override void LoadDefaultSettings()
    {
        settings = new DummyExtensionSettings
        {
            Value = "Test1"
        };
    }

    public override JToken GetSettings()
    {
        return JToken.FromObject(settings);
    }

    public override void SetSettings(JToken settings, bool isDefault)
    {
        // Replaces the whole settings object, so a control created earlier keeps pointing at the
        // old instance.
        this.settings = settings.ToObject<DummyExtensionSettings>();
    }

    public override Control CreateSettingControl()
    {
        return new DummyDeviceExtensionControl()
        {
            DummyExtensionSettings = settings
        };
    }

    public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
    {
        yield return settings.SetValueAction;
    }

    public override void Init(PluginManager pluginManager)
    {
        settings.SetValueAction.SetActionStartDelegate((pm, inputName) =>
        {
            settings.Value = "Input trigerred !";
        });

        // Property shared to all device instances and exposed for usage in dash editor
        pluginManager.AttachDelegate(LinkedDevice.DeviceDescriptor.Name + "_Value", GetType(),
            () => settings.Value);
    }

    public override void End(PluginManager pluginManager)
    {
        // The key must match the one built in Init, or the delegate stays attached.
        pluginManager.DetachDelegate(LinkedDevice.DeviceDescriptor.Name + "_Value", GetType());
    }

    public override void ConnectionStatusChanged(DeviceState currentDeviceState)
    {
        var ledDevice = LinkedDevice.GetInstances<LedModuleDevice>().FirstOrDefault();
        // Only a connected LED module, if the device has one, is asked for its serial number; a
        // missing module makes the comparison false.
        if (ledDevice?.CurrentDeviceState == DeviceState.Connected)
            ledDevice.GetSerialNumber();
    }
}
