/*
 * Plugin settings serialized with Newtonsoft.Json; members marked JsonIgnore carry runtime capture
 * state and flags that are not saved.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Simhub.Plugins.SimuLight.Core;
using System.ComponentModel;

namespace Simhub.Plugins.SimuLight.Models;

public class SimuLightSettings : INotifyPropertyChanged
{
    public AreaBuilder AreaBuilder { get; set; } = new AreaBuilder();
    [JsonIgnore]
    public CaptureState CaptureState { get; set; }
    public bool ShowRealTimePreview { get; set; } = false;
    public double ForcedWidth { get; set; } = 1920;
    public double ForcedHeight { get; set; } = 1080;
    [JsonIgnore]
    public bool ShowPreview => IsCaptureError || !ShowRealTimePreview ? (FreezeCapture && this.CaptureState?.Capture != null) : true;
    [JsonIgnore]
    public bool IsCaptureError { get; set; } = false;
    [JsonIgnore]
    public bool FreezeCapture { get; set; } = false;
    public AdaLightOutputSettings OutputSettings { get; } = new AdaLightOutputSettings();
    public BluetoothSettings BluetoothSettings { get; } = new BluetoothSettings();
    /// <summary>
    /// Left and top of 0.3 plus a 0.4 size leave equal 0.3 margins on each side, centering the
    /// brightness sensing area.
    /// </summary>
    public CaptureArea SceneBrightessSensingArea { get; } = new CaptureArea()
    {
        Height = 0.4,
        Width = 0.4,
        Top = 0.3,
        Left = 0.3
    };
    /// <summary>
    /// Builds a new one-item list on each access.
    /// </summary>
    public IEnumerable<CaptureArea> SceneBrightessSensingAreas => new List<CaptureArea>() { SceneBrightessSensingArea };

    public double LastLuminosity { get; internal set; }
    public float? SmoothedLuminosity { get; internal set; } = null;
}
