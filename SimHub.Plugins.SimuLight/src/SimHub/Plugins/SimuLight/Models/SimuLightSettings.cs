/*
 * Holds the plugin's capture and output settings plus runtime capture status, raising
 * PropertyChanged on each change so bindings update. Runtime values such as CaptureState,
 * IsCaptureError, FreezeCapture and RecreateCaptureEngine are JsonIgnore and not saved.
 * ShowPreview is computed from several of them, so each of their setters also announces
 * ShowPreview. Changing CaptureMode sets the RecreateCaptureEngine flag.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.SimuLight.Core;

namespace SimHub.Plugins.SimuLight.Models
{
    public class SimuLightSettings : INotifyPropertyChanged
    {
        private AreaBuilder _areaBuilder = new();
        /// <summary>
        /// Backing field for SmoothedLuminosity; null until a value is assigned.
        /// </summary>
        private float? _cachedSmoothedLuminosity;
        private CaptureMode _captureMode;
        private CaptureState? _captureState;
        private bool _enableCaptureEngine = true;
        /// <summary>
        /// Forced size defaults to 1920 wide by 1080 high.
        /// </summary>
        private double _forcedHeight = 1080;
        private double _forcedWidth = 1920;
        private bool _freezeCapture;
        private bool _isCaptureError;
        private double _lastLuminosity;
        private bool _openSimHubAfterPauseDelay = true;
        private bool _recreateCaptureEngine;
        private bool _showRealTimePreview;
        private bool _timerSounds = true;
        private bool _weightedAveragingMode = true;

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public AreaBuilder AreaBuilder
        {
            get => _areaBuilder;
            set
            {
                if (Equals(_areaBuilder, value))
                {
                    return;
                }

                _areaBuilder = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public CaptureState? CaptureState
        {
            get => _captureState;
            set
            {
                if (Equals(_captureState, value))
                {
                    return;
                }

                _captureState = value;
                // ShowPreview reads CaptureState.Capture, so it is announced before CaptureState
                // itself.
                OnPropertyChanged(nameof(ShowPreview));
                OnPropertyChanged(nameof(CaptureState));
            }
        }

        public bool ShowRealTimePreview
        {
            get => _showRealTimePreview;
            set
            {
                if (_showRealTimePreview == value)
                {
                    return;
                }

                _showRealTimePreview = value;
                OnPropertyChanged(nameof(ShowPreview));
                OnPropertyChanged(nameof(ShowRealTimePreview));
            }
        }

        public double ForcedWidth
        {
            get => _forcedWidth;
            set
            {
                if (_forcedWidth == value)
                {
                    return;
                }

                _forcedWidth = value;
                OnPropertyChanged();
            }
        }

        public double ForcedHeight
        {
            get => _forcedHeight;
            set
            {
                if (_forcedHeight == value)
                {
                    return;
                }

                _forcedHeight = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when preview is on with no capture error, or when frozen with a capture present.
        /// Example: error set, preview on, frozen and Capture non-null makes the left side false
        /// but the right side true, so the preview stays shown.
        /// </summary>
        [JsonIgnore]
        public bool ShowPreview => (!IsCaptureError && ShowRealTimePreview) || (FreezeCapture && CaptureState?.Capture is not null);

        [JsonIgnore]
        public bool IsCaptureError
        {
            get => _isCaptureError;
            set
            {
                if (_isCaptureError == value)
                {
                    return;
                }

                _isCaptureError = value;
                OnPropertyChanged(nameof(ShowPreview));
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool FreezeCapture
        {
            get => _freezeCapture;
            set
            {
                if (_freezeCapture == value)
                {
                    return;
                }

                _freezeCapture = value;
                OnPropertyChanged(nameof(ShowPreview));
                OnPropertyChanged();
            }
        }

        public bool OpenSimHubAfterPauseDelay
        {
            get => _openSimHubAfterPauseDelay;
            set
            {
                if (_openSimHubAfterPauseDelay == value)
                {
                    return;
                }

                _openSimHubAfterPauseDelay = value;
                OnPropertyChanged();
            }
        }

        public bool TimerSounds
        {
            get => _timerSounds;
            set
            {
                if (_timerSounds == value)
                {
                    return;
                }

                _timerSounds = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Output and Bluetooth settings are created once and have no setters, so only their
        /// contents change.
        /// </summary>
        public AdaLightOutputSettings OutputSettings { get; } = new();
        public BluetoothSettings BluetoothSettings { get; } = new();

        /// <summary>
        /// Wraps the single sensing area in a new list on every read.
        /// </summary>
        public IEnumerable<CaptureArea> SceneBrightessSensingAreas => new List<CaptureArea>() { SceneBrightessSensingArea };
        /// <summary>
        /// Centered box: Left 0.3 plus Width 0.4 ends at 0.7, leaving 0.3 on each side, and
        /// likewise vertically.
        /// </summary>
        public CaptureArea SceneBrightessSensingArea { get; } = new()
        {
            Height = 0.4,
            Width = 0.4,
            Top = 0.3,
            Left = 0.3
        };

        public double LastLuminosity
        {
            get => _lastLuminosity;
            // The internal setter restricts updates to this assembly; equal values raise nothing.
            internal set
            {
                if (_lastLuminosity == value)
                {
                    return;
                }

                _lastLuminosity = value;
                OnPropertyChanged();
            }
        }

        public float? SmoothedLuminosity
        {
            get => _cachedSmoothedLuminosity;
            internal set
            {
                // Equals compares the nullable values, so null to null or the same float counts as
                // unchanged.
                if (Equals(_cachedSmoothedLuminosity, value))
                {
                    return;
                }

                _cachedSmoothedLuminosity = value;
                OnPropertyChanged();
            }
        }

        public MonitorChoice TargetMonitor { get; } = new();
        public MultiMonitorChoice TargetMonitors { get; } = new();

        /// <summary>
        /// Write-only: setting true switches CaptureMode to Specific, which in turn sets
        /// RecreateCaptureEngine; false changes nothing. With no getter, Json.NET can read it from
        /// JSON but never writes it.
        /// </summary>
        public bool PrimaryMonitor
        {
            set
            {
                if (value)
                {
                    CaptureMode = CaptureMode.Specific;
                }
            }
        }

        /// <summary>
        /// Sets the same recreate flag as a capture mode change.
        /// </summary>
        public void OnPrimaryMonitorChanged()
        {
            RecreateCaptureEngine = true;
        }

        public CaptureMode CaptureMode
        {
            get => _captureMode;
            set
            {
                if (_captureMode == value)
                {
                    return;
                }

                _captureMode = value;
                // OnCaptureModeChanged runs before the CaptureMode notification, so the
                // RecreateCaptureEngine change is announced first.
                OnCaptureModeChanged();
                OnPropertyChanged();
            }
        }

        public void OnCaptureModeChanged()
        {
            RecreateCaptureEngine = true;
        }

        /// <summary>
        /// This class only ever sets it to true; resetting happens through the public setter.
        /// </summary>
        [JsonIgnore]
        public bool RecreateCaptureEngine
        {
            get => _recreateCaptureEngine;
            set
            {
                if (_recreateCaptureEngine == value)
                {
                    return;
                }

                _recreateCaptureEngine = value;
                OnPropertyChanged();
            }
        }

        public bool EnableCaptureEngine
        {
            get => _enableCaptureEngine;
            set
            {
                if (_enableCaptureEngine == value)
                {
                    return;
                }

                _enableCaptureEngine = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// With IgnoreAndPopulate and a default of false, a false value is omitted when saving and
        /// a missing value loads as false, although a new instance starts at true.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(false)]
        public bool WeightedAveragingMode
        {
            get => _weightedAveragingMode;
            set
            {
                if (_weightedAveragingMode == value)
                {
                    return;
                }

                _weightedAveragingMode = value;
                OnPropertyChanged();
            }
        }
    }
}
