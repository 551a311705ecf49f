/*
 * Defines the data shapes used to store device configuration and to describe device settings
 * panels. DevicesSaveSettings holds full per-device records, while DevicesSaveReference holds only
 * a list of instance entries. DeviceIndexInstance can be built from a saved record or from a live
 * device, and it derives that device's storage paths from its InstanceId. DeviceSettingControl
 * pairs a WPF control with a priority, title and kind.
 */
namespace SimHub.Plugins.Devices;

using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

internal class DevicesSaveSettings
{ 
    public List<DeviceSaveSettings> Devices { get; } = new List<DeviceSaveSettings>();
    public Guid? LastActiveDevice { get; set; }
}

internal class DevicesSaveReference
{
    public List<DeviceIndexInstance> Instances { get; } = new List<DeviceIndexInstance>();
    public Guid? LastActiveDevice { get; set; }

    public bool ForceIndentedSaving { get; set; }
}

public class DeviceIndexInstance
{
    public DeviceIndexInstance()
    {
    }

    /// <summary>
    /// Copies only the id and type name, so the index entry carries none of the record's settings.
    /// </summary>
    internal DeviceIndexInstance(DeviceSaveSettings s)
    {
        InstanceId = s.InstanceId;
        DeviceTypeName = s.DeviceTypeName;
    }

    public DeviceIndexInstance(DeviceInstance device)
    {
        InstanceId = device.InstanceId;
        // The type name comes from the descriptor's Name, which matches the DeviceTypeName field
        // that saved records use.
        DeviceTypeName = device.DeviceDescriptor.Name;
    }

    public Guid InstanceId { get; set; }
    public string DeviceTypeName { get; set; }

    public static string GetIndexPath()
    {
        // The path is relative and the same for every instance, so all devices share one index
        // file.
        return $"{@"PluginsData\Common\Devices"}\\index.json";
    }

    public string GetSettingsPath()
    {
        // Each instance gets its own folder, named by the Guid's default hyphenated text.
        return $"{@"PluginsData\Common\Devices"}\\{InstanceId}";
    }

    public string GetSettingsFile()
    {
        // This is the same folder as GetSettingsPath, with settings.json added.
        return Path.Combine($"{@"PluginsData\Common\Devices"}\\{InstanceId}", "settings.json");
    }
}

internal class DeviceSaveSettings
{
    public Guid InstanceId { get; set; }
    public string DeviceTypeID { get; set; }
    /// <summary>
    /// Device-specific settings are kept as raw JSON, with no typed shape at this level.
    /// </summary>
    public JToken Settings { get; set; }
    public string CustomName { get; set; }
    public string AutomaticName { get; set; }
    public string DeviceTypeName { get; set; }
    /// <summary>
    /// When a record omits these flags on load, the defaults of true are kept.
    /// </summary>
    public bool Enabled { get; set; } = true;
    public bool SuspendWhenMonitorIsOff { get; set; } = true;
    public byte[] CustomPicture { get; set; }
    public Dictionary<string, JToken> ExtensionSettings { get; set; } = new Dictionary<string, JToken>();
    public StandardDevicePreset LastStandardDevicePreset { get; set; }
}

public class DeviceSettingControl
{
    public DeviceSettingControl(
        System.Windows.Controls.Control control,
        int priority,
        string title,
        DeviceSettingControlKind deviceSettingControlKind,
        bool ignoreScrollViewer = false
    )
    {
        Control = control;
        Priority = priority;
        Title = title;
        DeviceSettingControlKind = deviceSettingControlKind;
        IgnoreScrollViewer = ignoreScrollViewer;
    }

    /// <summary>The control</summary>
    public System.Windows.Controls.Control Control { get; set; }

    public int Priority { get; set; }

    public string Title { get; set; }

    public DeviceSettingControlKind DeviceSettingControlKind { get; set; }

    /// <summary>
    /// Unlike the other properties, this one is fixed once the constructor runs.
    /// </summary>
    public bool IgnoreScrollViewer { get; }
}
