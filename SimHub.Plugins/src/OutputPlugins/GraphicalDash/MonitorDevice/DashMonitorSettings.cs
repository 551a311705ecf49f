using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PropertyChanged;
using SimHub.Plugins.SettingsBuilderModule;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.IO;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice
{
    /// <summary>
    /// Settings for a Dash Monitor
    /// </summary>
    public class DashMonitorSettings : IDashboardSettingsSource, INotifyPropertyChanged
    {
        #region Constructors

        public DashMonitorSettings()
        {
            // The child objects are created by get-only initializers before this body runs and are
            // never replaced, so these subscriptions hold for the lifetime of this instance.
            TargetMonitor.MonitorChanged += TargetMonitor_MonitorChanged;
            ActionBindingParameters.ActionTriggered += ActionBindingParameters_ActionTriggered;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns the dynamic button actions corresponding to the current settings.
        /// </summary>
        public IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            // Add playlist actions first, to avoid collisions with future new dynamic actions added here
            foreach (var action in DashPlaylistManager.GetDynamicActions())
            {
                yield return action;
            }

            // This is a lazy iterator. Nothing runs until enumeration starts, and
            // DashPlaylistManager must be set by then or enumeration throws. Playlist actions come
            // first, then the fixed actions that are always offered.
            foreach (var action in ActionBindingParameters.GetFixedDynamicActions())
            {
                yield return action;
            }

            // This is read when enumeration reaches this point, not when the method is called.
            // Re-enumerate after UseDedicatedControls or ForceControlsOverride changes.
            if (UseDedicatedControlsEx)
            {
                foreach (var action in ActionBindingParameters.GetDynamicActions())
                {
                    yield return action;
                }
            }
        }

        #region Action binding and helpers

        /// <summary>
        /// The parameters used when triggering dynamic actions.
        /// </summary>
        public DashMonitorBindingParameters ActionBindingParameters { get; } = new DashMonitorBindingParameters();

        /// <summary>
        /// Raised when a dynamic action is triggered.
        /// </summary>
        public event EventHandler<DashActions> ActionTriggered;

        private void ActionBindingParameters_ActionTriggered(object sender, DashActions e)
        {
            // The original sender (the binding parameters) is passed through unchanged.
            // TargetMonitorChanged instead reports this settings object as sender.
            ActionTriggered?.Invoke(sender, e);
        }

        #endregion Action binding and helpers

        /// <summary>
        /// The target monitor raised the MonitorChanged event.
        /// </summary>
        public event EventHandler TargetMonitorChanged;

        private void TargetMonitor_MonitorChanged(object sender, EventArgs e)
        {
            // Listeners receive this settings object as sender, not the MonitorChoice that raised
            // the event.
            TargetMonitorChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Raised when the target location mode has changed
        /// </summary>
        public event EventHandler TargetLocationModeChanged;

        /// <summary>
        /// Called when the target location mode changed
        /// </summary>
        public void OnTargetLocationModeChanged()
        {
            TargetLocationModeChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Saves the current coordinates
        /// </summary>
        public void SaveCoordinates()
        {
            SaveCoordinatesRequested?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// A request for saving the current coordinates has been raised.
        /// </summary>
        public event EventHandler SaveCoordinatesRequested;

        /// <summary>
        /// A request for reopening the window has been raised.
        /// </summary>
        public event EventHandler ReOpenRequested;

        /// <summary>
        /// A request for opening the window has been raised.
        /// </summary>
        public event EventHandler ForceOpenRequested;

        /// <summary>
        /// Reopens the dash
        /// </summary>
        public void ReOpen()
        {
            ReOpenRequested?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Forces the dash to be opened
        /// </summary>
        public void ForceOpen()
        {
            ForceOpenRequested?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Can be used in next Dashboards
        /// </summary>
        public ExternalSettingsValuesStoreSettings GetDashSettingsStore(string dashCode, string contextId)
        {
            // Folder and extension are dropped and case is folded. For example,
            // "Dashes\MyDash.djson" and "mydash.json" share the key "mydash". dashCode must be
            // non-null and a valid path string, or this throws.
            string normalizedKey = Path.GetFileNameWithoutExtension(dashCode).ToLowerInvariant();

            // Every caller with the same key gets the same store instance. Under concurrent calls
            // the factory may run more than once, but only one result is kept and returned.
            return _dashSettingsValuesStores.GetOrAdd(normalizedKey, (string code) => new ExternalSettingsValuesStoreSettings());
        }

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods

        /// <summary>
        /// The info for the target monitor
        /// </summary>
        public MonitorChoice TargetMonitor { get; } = new MonitorChoice();

        private bool _useIdleDashboard;

        public bool UseIdleDashboard
        {
            get => _useIdleDashboard;
            set
            {
                // The equality guard keeps repeated assignments of the same value from raising
                // PropertyChanged. The other setters follow the same pattern.
                if (_useIdleDashboard == value)
                    return;
                _useIdleDashboard = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This private field is serialized explicitly so the per-dashboard stores survive save and
        /// reload without being exposed as a property.
        /// </summary>
        [JsonProperty]
        private ConcurrentDictionary<string, ExternalSettingsValuesStoreSettings> _dashSettingsValuesStores = new ConcurrentDictionary<string, ExternalSettingsValuesStoreSettings>();

        /// <summary>
        /// The dashboard selection
        /// </summary>
        public DashboardSelection Dashboard { get; } = new DashboardSelection();

        /// <summary>
        /// The Idle dashboard selection
        /// </summary>
        public DashboardSelection IdleDashboard { get; } = new DashboardSelection();

        private TargetLocationMode _targetLocationMode;

        /// <summary>
        /// What mode to use for the window location
        /// </summary>
        public TargetLocationMode TargetLocationMode
        {
            get => _targetLocationMode;
            set
            {
                if (_targetLocationMode == value)
                    return;
                _targetLocationMode = value;
                // TargetLocationModeChanged fires before PropertyChanged, and the new value is
                // already stored when either is raised.
                OnTargetLocationModeChanged();
                OnPropertyChanged();
            }
        }

        private bool _useDedicatedControls;

        /// <summary>
        /// Indicates if the dashboards should use their own dedicated set of control buttons
        /// </summary>
        public bool UseDedicatedControls
        {
            get => _useDedicatedControls;
            set
            {
                if (_useDedicatedControls == value)
                    return;

                _useDedicatedControls = value;
                // UseDedicatedControlsEx is computed from this flag, so bindings on it must be
                // told separately. It also decides whether dedicated actions appear in
                // GetDynamicButtonActions.
                OnPropertyChanged(nameof(UseDedicatedControlsEx));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if a shortcut controls shall be used
        /// </summary>
        [JsonIgnore]
        public bool UseDedicatedControlsEx => ForceControlsOverride || UseDedicatedControls;

        /// <summary>
        /// This is runtime state and is excluded from serialization, like the other JsonIgnore
        /// flags.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// Indicates if the dash is running
        /// </summary>
        [JsonIgnore]
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                if (_isRunning == value)
                    return;
                _isRunning = value;
                OnPropertyChanged();
            }
        }

        private WindowPositionSettings _targetWindowPositionSettings;

        /// <summary>
        /// Which settings to use for the target window position
        /// </summary>
        public WindowPositionSettings TargetWindowPositionSettings
        {
            get => _targetWindowPositionSettings;

            set
            {
                // The static Equals is null-safe and uses whatever equality WindowPositionSettings
                // defines, so an equal but distinct instance is not stored and raises no
                // notification.
                if (Equals(_targetWindowPositionSettings, value))
                    return;

                _targetWindowPositionSettings = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Json.NET leaves this initializer value in place when saved settings lack the key, so
        /// older files default to true.
        /// </summary>
        private bool _saveLastScreens = true;

        /// <summary>
        /// If we want to save the last screens configuration.
        /// Keeps them until next restart of SimHub.
        /// </summary>
        public bool SaveLastScreens
        {
            get => _saveLastScreens;
            set
            {
                if (_saveLastScreens == value)
                    return;
                _saveLastScreens = value;
                OnPropertyChanged();
            }
        }

        private WindowPositionSettings _lastWindowPositionSettings;

        /// <summary>
        /// Last know window position settings
        /// </summary>
        public WindowPositionSettings LastWindowPositionSettings
        {
            get => _lastWindowPositionSettings;

            set
            {
                // Same rule as TargetWindowPositionSettings: an equal instance is ignored.
                if (Equals(_lastWindowPositionSettings, value))
                    return;

                _lastWindowPositionSettings = value;

                OnPropertyChanged();
            }
        }

        private bool _manuallyClosed;

        /// <summary>
        /// Indicate if the dashboard has been manually closed
        /// </summary>
        [JsonIgnore]
        public bool ManuallyClosed
        {
            get => _manuallyClosed;
            set
            {
                if (_manuallyClosed == value)
                    return;
                _manuallyClosed = value;
                OnPropertyChanged();
            }
        }

        private bool _forceOpened;

        /// <summary>
        /// With this flag, the window will reopen itself
        /// </summary>
        [JsonIgnore]
        public bool ForceOpened
        {
            get => _forceOpened;
            set
            {
                if (_forceOpened == value)
                    return;
                _forceOpened = value;
                OnPropertyChanged();
            }
        }

        private DashStartMode _startMode;

        /// <summary>
        /// The start mode of the dash
        /// </summary>
        public DashStartMode StartMode
        {
            get => _startMode;
            set
            {
                if (_startMode == value)
                    return;
                _startMode = value;
                // ShowIgnoreReplaysOption depends on StartMode, so its visibility must be
                // refreshed here.
                OnPropertyChanged(nameof(ShowIgnoreReplaysOption));
                OnPropertyChanged();
            }
        }

        private ExpressionValue _computedOpeningCondition = (ExpressionValue)"";

        /// <summary>
        /// Computed opening condition
        /// </summary>
        public ExpressionValue ComputedOpeningCondition
        {
            get => _computedOpeningCondition;
            set
            {
                if (Equals(_computedOpeningCondition, value))
                    return;
                _computedOpeningCondition = value;
                OnPropertyChanged();
            }
        }

        private bool _forceControlsOverride;

        /// <summary>
        /// Overrides the hotkeys enable status
        /// </summary>
        [JsonIgnore]
        public bool ForceControlsOverride
        {
            get => _forceControlsOverride;
            // This is a runtime-only override. It is not serialized and can only be set from
            // within this assembly.
            internal set
            {
                if (_forceControlsOverride == value)
                    return;
                _forceControlsOverride = value;
                // This changes UseDedicatedControlsEx even when UseDedicatedControls is false, so
                // the computed property is notified too.
                OnPropertyChanged(nameof(UseDedicatedControlsEx));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This defaults to true for the same reason when the key is missing from saved settings.
        /// </summary>
        private bool _startAlwaysOnTop = true;

        /// <summary>
        /// Indicates if the window should be always on top
        /// </summary>
        public bool StartAlwaysOnTop
        {
            get => _startAlwaysOnTop;
            set
            {
                if (_startAlwaysOnTop == value)
                    return;
                _startAlwaysOnTop = value;
                OnPropertyChanged();
            }
        }

        private bool _ignoreReplays;

        /// <summary>
        /// Indicates whether the display should not start when in replay mode
        /// </summary>
        public bool IgnoreReplays
        {
            get => _ignoreReplays;
            set
            {
                if (_ignoreReplays == value)
                    return;
                _ignoreReplays = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// If the settings should be displayed
        /// </summary>
        [JsonIgnore]
        public bool ShowIgnoreReplaysOption =>
            StartMode == DashStartMode.GameProcessDetected ||
            StartMode == DashStartMode.GameConnected ||
            StartMode == DashStartMode.Computed;

        private DashPlaylistManager _dashPlaylistManager;

        /// <summary>
        /// Manages the dash playlist.
        /// </summary>
        [JsonIgnore]
        public DashPlaylistManager DashPlaylistManager
        {
            get => _dashPlaylistManager;
            set
            {
                // Assigning the same manager again raises no notification.
                if (Equals(_dashPlaylistManager, value))
                    return;

                _dashPlaylistManager = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Contains the DashPlaylist settings.
        /// </summary>
        public DashPlaylistSettings DashPlaylistSettings { get; } = new DashPlaylistSettings();

        private string _informationMessage;

        /// <summary>
        /// Holds an information message
        /// </summary>
        [JsonIgnore]
        public string InformationMessage
        {
            get => _informationMessage;
            internal set
            {
                // The comparison is ordinal, so a change only in letter case still counts as a
                // change and notifies.
                if (string.Equals(_informationMessage, value, StringComparison.Ordinal))
                    return;

                _informationMessage = value;
                OnPropertyChanged();
            }
        }
    }
}
