/*
 * Converts between live device instances and their saved form, and builds a device's extensions.
 * ToDeviceSaveSettings snapshots a device, ConvertToInstance rebuilds one from a saved record by
 * finding the descriptor with the same type ID, and CreateExtensions asks every registered filter
 * for extension types. Rebuilding follows a fixed order: settings, forced settings, extensions,
 * extension settings, then Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.Devices.DeviceExtensions;

namespace SimHub.Plugins.Devices.Extensions;

internal static class ConverterExtensions
{
    public static DeviceSaveSettings ToDeviceSaveSettings(this DeviceInstance device, bool forTemplate = false, bool forDefaultSettings = false)
    {
        var result = new DeviceSaveSettings
        {
            InstanceId = device.InstanceId,
            DeviceTypeID = device.DeviceDescriptor.DeviceTypeID,
            CustomName = device.CustomName,
            AutomaticName = device.AutomaticName,
            Settings = device.GetSettings(forTemplate, forDefaultSettings),
            ExtensionSettings = device.GetExtensionsSettings(),
            DeviceTypeName = device.DeviceDescriptor.Name,
            CustomPicture = device.CustomPicture,
            Enabled = device.Enabled,
            SuspendWhenMonitorIsOff = device.SuspendWhenMonitorIsOff
        };
        // Templates leave out the last applied standard preset, so it stays at its default in the
        // result.
        if (!forTemplate)
            result.LastStandardDevicePreset = device.LastStandardDevicePreset;
        return result;
    }

    public static IEnumerable<DeviceExtension> CreateExtensions(this DevicesPluginSettings settings,
        DeviceInstance instance)
    {
        // Distinct keeps a type named by two filters from being created twice for one device.
        var extensionsTypes = settings.DeviceExtensionsFilters
            .SelectMany(i => i.GetExtensionsTypes(instance)).Distinct();
        foreach (var extensionType in extensionsTypes)
        {
            DeviceExtension result = null;
            try
            {
                result = Activator.CreateInstance(extensionType) as DeviceExtension;
                result.LinkedDevice = instance;
            }
            catch (Exception e)
            {
                // Creation errors are logged and the loop goes on with the next type.
                Logging.Current.Error(e.ToString());
            }
            yield return result;
        }
    }

    public static DeviceInstance ConvertToInstance(this DeviceSaveSettings device, DevicesPluginSettings settings, bool isDefault = false)
    {
        DeviceInstance result = null;
        var model = settings
            .DeviceDescriptors.FirstOrDefault(i => i.DeviceTypeID == device.DeviceTypeID);
        // An unknown device type ID yields null instead of throwing.
        if (model != null)
        {
            result = model.Factory();
            result.InstanceId = device.InstanceId;
            result.CustomName = device.CustomName;
            result.AutomaticName = device.AutomaticName;
            result.DeviceDescriptor = model;
            result.CustomPicture = device.CustomPicture;
            // Defaults leave Enabled, SuspendWhenMonitorIsOff and the last preset as the factory
            // created them.
            if (!isDefault)
            {
                result.Enabled = device.Enabled;
                result.SuspendWhenMonitorIsOff = device.SuspendWhenMonitorIsOff;
                result.LastStandardDevicePreset = device.LastStandardDevicePreset;
            }
            result.SetSettings(device.Settings, isDefault);
            // Forced settings are applied after SetSettings so saved values cannot override them.
            result.DeviceDescriptor.EnsureForcedSettings(result);
            // Extensions are created only after DeviceDescriptor is set, since filters receive the
            // instance, and before their settings are loaded and Init runs.
            result.DeviceExtensions.AddRange(settings.CreateExtensions(result));
            result.LoadExtensionsSettings(device?.ExtensionSettings, isDefault);
            result.Init(PluginManager.Instance);
        }
        return result;
    }
}
