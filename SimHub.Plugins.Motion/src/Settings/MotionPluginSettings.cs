/*
 * Holds the motion plugin's saved options and its live runtime state as one bindable object. Each
 * setter stores a value only when it differs and then raises PropertyChanged, so bound views
 * refresh only on real changes. Devices is an observable list whose changes point every device
 * back at this object. CurrentDevice resolves the selected device from SelectedDeviceId, marks it
 * active and marks the others inactive. Members marked JsonIgnore, such as licence flags, the
 * current game, the log container and WorkerState, are kept out of Newtonsoft.Json output. A
 * gear-change button bumps a counter that HasGearEngagedChanged drains, and DataUpdate passes each
 * game data tick to every device.
 */
namespace Simhub.Plugins.Motion.Settings;

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SimHub.Plugins;
using SimHub.Plugins.Motion.TrackProfiler;
using TaltaZa.WPF.Log;

#nullable enable

public class MotionPluginSettings : INotifyPropertyChanged
{
    /// <summary>
    /// Counts gear-change presses since the last HasGearEngagedChanged call. It is touched only
    /// through Interlocked, so an increment cannot be lost against the reset to zero.
    /// </summary>
    private int _gearEngaged;
    private bool _showLegend;
    private bool _showMotionLogTab;
    private bool _showHeaderSelector = true;
    /// <summary>
    /// Field initialisers are the defaults an object keeps when a setting is missing from the
    /// loaded JSON, because Newtonsoft.Json constructs the object first and then assigns only the
    /// keys it finds.
    /// </summary>
    private int _gainSteps = 2;
    private int _smoothingSteps = 2;
    private int _motionRecordsKeepDays = 10;
    private int _profileRevisionsKeepDays = 30;
    private bool _profileRevisionsKeepAll;
    private MotionDevice? _lastDevice;
    private Guid _selectedDeviceId;
    private bool _welcomeLayerDismissed;
    /// <summary>
    /// Marked non-null but holds null until the internal LogContainer setter runs, so reads before
    /// that return null.
    /// </summary>
    private LogContainer _logContainer = null!;
    private bool _hasActiveMotionLicence;
    private bool _baseLicenceMissing;
    private bool _motionLicenceMissing;
    private TimeSpan _motionTrialRemainingTime;
    private bool _motionTrialExpired;
    private bool _hasBaseLicence;
    private bool _hasMotionAddonLicence;
    private bool _isCustomGame;
    private SupportedGameManager? _currentGame;
    private TrackProfilerModel? _trackProfilerModel;
    private bool _trackProfilerAvailable;
    private bool _enableTrackProfiler = true;
    private bool _useMultimediaTimer;
    private double _trackProfilerDistance = 300d;
    private bool _devMode;
    private bool _apiEnabled;
    /// <summary>
    /// Each new settings object starts with a fresh random token in "N" format (32 hex digits, no
    /// hyphens), which a stored ApiToken value then replaces.
    /// </summary>
    private string _apiToken = Guid.NewGuid().ToString("N");
    private bool _enableTransitionsView;

    [UsedImplicitly]
    public ObservableCollection<MotionDevice> Devices { get; } = new();

    /// <summary>
    /// Devices added after construction, including those filled in during deserialization, go
    /// through Devices_CollectionChanged because the handler is attached here.
    /// </summary>
    public MotionPluginSettings()
    {
        // The callback ignores both arguments and only increments the counter, so several presses
        // between polls still produce a single true from HasGearEngagedChanged.
        GearInput = new DynamicButtonAction("MotionGearChange",
            (p, s) =>
            {
                Interlocked.Increment(ref _gearEngaged);
            });

        Devices.CollectionChanged += Devices_CollectionChanged;
    }

    /// <summary>
    /// Every kind of change (add, remove, reset) walks the whole list instead of e.NewItems, so
    /// each device still present afterwards references this object. Removed devices are not
    /// touched.
    /// </summary>
    private void Devices_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // update all devices
        foreach (var device in Devices)
        {
            device.MotionPluginSettings = this;
        }
    }

    public int GainSteps
    {
        get => _gainSteps;
        set
        {
            if (_gainSteps == value)
            {
                return;
            }

            _gainSteps = value;
            OnPropertyChanged(nameof(GainSteps));
        }
    }

    public int SmoothingSteps
    {
        get => _smoothingSteps;
        set
        {
            if (_smoothingSteps == value)
            {
                return;
            }

            _smoothingSteps = value;
            OnPropertyChanged(nameof(SmoothingSteps));
        }
    }

    public bool ShowLegend
    {
        get => _showLegend;
        set
        {
            if (_showLegend == value)
            {
                return;
            }

            _showLegend = value;
            OnPropertyChanged(nameof(ShowLegend));
        }
    }

    /// <summary>
    /// Together with Populate, a JSON file that lacks this key makes Newtonsoft.Json set the value
    /// to true, even though the field starts false. An object built without deserialization still
    /// reads false.
    /// </summary>
    [DefaultValue(true)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool ShowMotionLogTab
    {
        get => _showMotionLogTab;
        set
        {
            if (_showMotionLogTab == value)
            {
                return;
            }

            _showMotionLogTab = value;
            OnPropertyChanged(nameof(ShowMotionLogTab));
        }
    }

    public int MotionRecordsKeepDays
    {
        get => _motionRecordsKeepDays;
        set
        {
            if (_motionRecordsKeepDays == value)
            {
                return;
            }

            _motionRecordsKeepDays = value;
            OnPropertyChanged(nameof(MotionRecordsKeepDays));
        }
    }

    public int ProfileRevisionsKeepDays
    {
        get => _profileRevisionsKeepDays;
        set
        {
            if (_profileRevisionsKeepDays == value)
            {
                return;
            }

            _profileRevisionsKeepDays = value;
            OnPropertyChanged(nameof(ProfileRevisionsKeepDays));
        }
    }

    /// <summary>
    /// Same Populate rule as ShowMotionLogTab: a missing key loads as true, while the field default
    /// is false.
    /// </summary>
    [DefaultValue(true)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool ProfileRevisionsKeepAll
    {
        get => _profileRevisionsKeepAll;
        set
        {
            if (_profileRevisionsKeepAll == value)
            {
                return;
            }

            _profileRevisionsKeepAll = value;
            OnPropertyChanged(nameof(ProfileRevisionsKeepAll));
        }
    }

    public bool ShowHeaderSelector
    {
        get => _showHeaderSelector;
        set
        {
            if (_showHeaderSelector == value)
            {
                return;
            }

            _showHeaderSelector = value;
            OnPropertyChanged(nameof(ShowHeaderSelector));
        }
    }

    /// <summary>
    /// Reads and clears the counter in one atomic step. For example, three presses return true and
    /// leave 0, so the next call returns false unless another press arrives.
    /// </summary>
    public bool HasGearEngagedChanged()
    {
        if (Interlocked.Exchange(ref _gearEngaged, 0) > 0)
        {
            return true;
        }

        return false;
    }

    public event EventHandler? CurrentDeviceChanged;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Not saved itself; it is rebuilt from the saved SelectedDeviceId.
    /// </summary>
    [JsonIgnore]
    public MotionDevice CurrentDevice
    {
        get
        {
            // Fast path: while the cached device still matches the selection, there is no scan and
            // no IsActive writes.
            if (_lastDevice?.DeviceId == SelectedDeviceId)
            {
                return _lastDevice;
            }

            // When no device has the selected id (for example an id not in the list), the first
            // device is chosen. With an empty list, First() throws InvalidOperationException.
            var motionDevice = Devices?.FirstOrDefault(i => i.DeviceId == SelectedDeviceId) ?? Devices!.First();
            // This raises notifications before _lastDevice is updated, so a handler that reads
            // CurrentDevice here repeats the lookup and finds this same device by id.
            SelectedDeviceId = motionDevice.DeviceId;
            _lastDevice = motionDevice;
            // Unlike the setter, the getter does not close child views of the devices it
            // deactivates and does not raise CurrentDeviceChanged.
            motionDevice.IsActive = true;
            foreach (var d in Devices)
            {
                if (d != motionDevice)
                {
                    d.IsActive = false;
                }
            }

            return motionDevice;
        }
        set
        {
            // A null value is ignored, and selecting the already cached device is a no-op with no
            // events.
            if (value == null || _lastDevice?.DeviceId == value.DeviceId)
            {
                return;
            }

            // SelectedDeviceId changes before _lastDevice, so a CurrentDevice read triggered by
            // its notification takes the lookup path and resolves the device by id.
            SelectedDeviceId = value.DeviceId;
            value.IsActive = true;
            foreach (var d in Devices)
            {
                if (d != value)
                {
                    d.IsActive = false;
                    d.CloseChildViews();
                }
            }

            _lastDevice = value;
            // Both notifications fire only after the active flags and the cache are consistent.
            OnPropertyChanged(nameof(CurrentDevice));
            CurrentDeviceChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The saved form of the selection. Changing it also announces CurrentDevice, so bindings
    /// re-read the device through the getter's lookup.
    /// </summary>
    public Guid SelectedDeviceId
    {
        get => _selectedDeviceId;
        set
        {
            if (_selectedDeviceId == value)
            {
                return;
            }

            _selectedDeviceId = value;
            OnPropertyChanged(nameof(CurrentDevice));
            OnPropertyChanged(nameof(SelectedDeviceId));
        }
    }

    public bool WelcomeLayerDismissed
    {
        get => _welcomeLayerDismissed;
        set
        {
            if (_welcomeLayerDismissed == value)
            {
                return;
            }

            _welcomeLayerDismissed = value;
            // ShowLayer is derived from this flag, so it is announced together with it.
            OnPropertyChanged(nameof(ShowLayer));
            OnPropertyChanged(nameof(WelcomeLayerDismissed));
        }
    }

    [JsonIgnore]
    public bool ShowLayer => !WelcomeLayerDismissed;

    public DynamicButtonAction GearInput { get; }

    [JsonIgnore]
    public LogContainer LogContainer
    {
        get => _logContainer;
        // The internal setters in this class mark values the plugin assembly sets at run time;
        // they are never loaded from the settings file.
        internal set
        {
            if (Equals(_logContainer, value))
            {
                return;
            }

            _logContainer = value;
            OnPropertyChanged(nameof(LogContainer));
        }
    }

    [JsonIgnore]
    public bool HasActiveMotionLicence
    {
        get => _hasActiveMotionLicence;
        internal set
        {
            if (_hasActiveMotionLicence == value)
            {
                return;
            }

            _hasActiveMotionLicence = value;
            OnPropertyChanged(nameof(HasActiveMotionLicence));
        }
    }

    [JsonIgnore]
    public bool BaseLicenceMissing
    {
        get => _baseLicenceMissing;
        internal set
        {
            if (_baseLicenceMissing == value)
            {
                return;
            }

            _baseLicenceMissing = value;
            OnPropertyChanged(nameof(BaseLicenceMissing));
        }
    }

    [JsonIgnore]
    public bool MotionLicenceMissing
    {
        get => _motionLicenceMissing;
        internal set
        {
            if (_motionLicenceMissing == value)
            {
                return;
            }

            _motionLicenceMissing = value;
            OnPropertyChanged(nameof(MotionLicenceMissing));
        }
    }

    [JsonIgnore]
    public TimeSpan MotionTrialRemainingTime
    {
        get => _motionTrialRemainingTime;
        internal set
        {
            if (TimeSpan.Equals(_motionTrialRemainingTime, value))
            {
                return;
            }

            _motionTrialRemainingTime = value;
            // The formatted string depends on this value, so it is announced first.
            OnPropertyChanged(nameof(MotionTrialRemainingTimeString));
            OnPropertyChanged(nameof(MotionTrialRemainingTime));
        }
    }

    [JsonIgnore]
    public string MotionTrialRemainingTimeString => MotionTrialRemainingTime.ToString("mm\\:ss");

    [JsonIgnore]
    public bool MotionTrialExpired
    {
        get => _motionTrialExpired;
        internal set
        {
            if (_motionTrialExpired == value)
            {
                return;
            }

            _motionTrialExpired = value;
            OnPropertyChanged(nameof(MotionTrialExpired));
        }
    }

    [JsonIgnore]
    public bool HasBaseLicence
    {
        get => _hasBaseLicence;
        internal set
        {
            if (_hasBaseLicence == value)
            {
                return;
            }

            _hasBaseLicence = value;
            OnPropertyChanged(nameof(HasBaseLicence));
        }
    }

    [JsonIgnore]
    public bool HasMotionAddonLicence
    {
        get => _hasMotionAddonLicence;
        internal set
        {
            if (_hasMotionAddonLicence == value)
            {
                return;
            }

            _hasMotionAddonLicence = value;
            OnPropertyChanged(nameof(HasMotionAddonLicence));
        }
    }

    [JsonIgnore]
    public bool IsCustomGame
    {
        get => _isCustomGame;
        internal set
        {
            if (_isCustomGame == value)
            {
                return;
            }

            _isCustomGame = value;
            OnPropertyChanged(nameof(IsCustomGame));
        }
    }

    [JsonIgnore]
    public SupportedGameManager? CurrentGame
    {
        get => _currentGame;
        internal set
        {
            if (Equals(_currentGame, value))
            {
                return;
            }

            _currentGame = value;
            OnPropertyChanged(nameof(CurrentGame));
        }
    }

    [JsonIgnore]
    public TrackProfilerModel? TrackProfilerModel
    {
        get => _trackProfilerModel;
        internal set
        {
            if (Equals(_trackProfilerModel, value))
            {
                return;
            }

            _trackProfilerModel = value;
            OnPropertyChanged(nameof(TrackProfilerModel));
        }
    }

    [JsonIgnore]
    public bool TrackProfilerAvailable
    {
        get => _trackProfilerAvailable;
        internal set
        {
            if (_trackProfilerAvailable == value)
            {
                return;
            }

            _trackProfilerAvailable = value;
            OnPropertyChanged(nameof(TrackProfilerAvailable));
        }
    }

    public bool EnableTrackProfiler
    {
        get => _enableTrackProfiler;
        set
        {
            if (_enableTrackProfiler == value)
            {
                return;
            }

            _enableTrackProfiler = value;
            OnPropertyChanged(nameof(EnableTrackProfiler));
        }
    }

    /// <summary>
    /// Stored under the key "UseMultimediaTimer2", so a value saved under the property's own name
    /// is not read into it.
    /// </summary>
    [JsonProperty("UseMultimediaTimer2")]
    public bool UseMultimediaTimer
    {
        get => _useMultimediaTimer;
        set
        {
            if (_useMultimediaTimer == value)
            {
                return;
            }

            _useMultimediaTimer = value;
            OnPropertyChanged(nameof(UseMultimediaTimer));
        }
    }

    [JsonIgnore]
    public WorkerState WorkerState { get; } = new();

    public double TrackProfilerDistance
    {
        get => _trackProfilerDistance;
        set
        {
            // Exact double comparison, so any difference at all raises a notification.
            if (_trackProfilerDistance == value)
            {
                return;
            }

            _trackProfilerDistance = value;
            OnPropertyChanged(nameof(TrackProfilerDistance));
        }
    }

    [JsonIgnore]
    public bool DevMode
    {
        get => _devMode;
        internal set
        {
            if (_devMode == value)
            {
                return;
            }

            _devMode = value;
            OnPropertyChanged(nameof(DevMode));
        }
    }

    public bool ApiEnabled
    {
        get => _apiEnabled;
        set
        {
            if (_apiEnabled == value)
            {
                return;
            }

            _apiEnabled = value;
            OnPropertyChanged(nameof(ApiEnabled));
        }
    }

    public string ApiToken
    {
        get => _apiToken;
        set
        {
            // Ordinal comparison: tokens that differ only in letter case count as a change.
            if (string.Equals(_apiToken, value, StringComparison.Ordinal))
            {
                return;
            }

            _apiToken = value;
            OnPropertyChanged(nameof(ApiToken));
        }
    }

    public bool EnableTransitionsView
    {
        get => _enableTransitionsView;
        set
        {
            if (_enableTransitionsView == value)
            {
                return;
            }

            _enableTransitionsView = value;
            OnPropertyChanged(nameof(EnableTransitionsView));
        }
    }

    /// <summary>
    /// Forwards the tick to each device in list order. Enumerating the ObservableCollection throws
    /// InvalidOperationException if Devices is changed during the loop.
    /// </summary>
    internal void DataUpdate(PluginManager pluginManager, GameReaderCommon.GameData data)
    {
        foreach (var device in Devices)
        {
            device.DataUpdate(pluginManager, data);
        }
    }

    /// <summary>
    /// Handlers run synchronously on the thread that called the setter.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
