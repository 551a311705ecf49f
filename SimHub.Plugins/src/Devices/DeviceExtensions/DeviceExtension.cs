/*
 * Defines the contract for add-ons attached to a single device: settings travel as JToken through
 * GetSettings and SetSettings, Init and End bracket use with the plugin manager, and DataUpdate
 * receives the current game data by reference. LinkedDevice can be assigned only inside this
 * assembly, and ConnectionStatusChanged does nothing unless overridden.
 */
using System.Collections.Generic;
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.DeviceExtensions;

public abstract class DeviceExtension
{
    public abstract void LoadDefaultSettings();
    public abstract JToken GetSettings();
    public abstract void SetSettings(JToken settings, bool isDefault);
    public abstract void DataUpdate(PluginManager pluginManager, ref GameData data);
    public abstract void Init(PluginManager pluginManager);
    public abstract void End(PluginManager pluginManager);
    public abstract Control CreateSettingControl();
    public DeviceInstance LinkedDevice { get; internal set; }
    public abstract IEnumerable<DynamicButtonAction> GetDynamicButtonActions();
    public abstract string ExtentionTabTitle { get; }

    public virtual void ConnectionStatusChanged(DeviceState currentDeviceState)
    {
            
    }
}
