using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Newtonsoft.Json;
using SimHub.Plugins.BrightnessControl;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// The settings of one bitmap screen (what BitmapDisplayBase reads on each frame): the dashboards it shows,
    /// its orientation, split, touch, brightness and LED options. Each kind of screen derives
    /// BitmapDisplaySettings&lt;T&gt;, says what its hardware can do through the virtual members and creates
    /// its display manager (CreateManagerInstance). Every change is notified; the display reopens or re-renders on it.
    /// </summary>
    public abstract class BitmapDisplaySettings : INotifyPropertyChanged, IScreenOffsetsSettings
    {
        protected BitmapDisplaySettings(string ledFileName)
        {
            LedFileName = ledFileName;
        }

        protected BitmapDisplaySettings() : this(null)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Screen actions (ActionA..D, NextScreen, PreviousScreen, FirstScreen, CycleNextDash, CyclePreviousDash) for the primary dashboard.</summary>
        public event EventHandler<string> ActionTriggered;

        /// <summary>Screen actions for the overlay dashboard.</summary>
        public event EventHandler<string> OverlayActionTriggered;

        /// <summary>Screen actions for the second dashboard of a split screen.</summary>
        public event EventHandler<string> SplitActionTriggered;

        public void TriggerPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void OnPropertyChanged(string propertyName) => TriggerPropertyChanged(propertyName);

        protected void NotifyPropertyChanged(string propertyName) => TriggerPropertyChanged(propertyName);

        protected void RaisePropertyChanged(string propertyName) => TriggerPropertyChanged(propertyName);

        /// <summary>Raises ActionTriggered: a screen action for the primary dashboard (what the device's TriggerAction asks).</summary>
        public void TriggerAction(string action) => ActionTriggered?.Invoke(this, action);

        /// <summary>Creates the display manager that drives this kind of screen with these settings.</summary>
        public abstract BitmapDisplayBase CreateManagerInstance();

        /// <summary>Drops the display manager, so that the device makes a new one (CreateManagerInstance) on its next update.</summary>
        protected void RequireManagerRebuid()
        {
            var instance = BitmapDisplayInstance;
            BitmapDisplayInstance = null;
            instance?.Dispose();
        }

        /// <summary>Ids of the screens of this kind seen so far.</summary>
        public abstract IEnumerable<string> GetIdList();

        [JsonIgnore]
        public string LedFileName { get; }

        [JsonIgnore]
        public BitmapDisplayBase BitmapDisplayInstance { get; set; }

        public bool Enabled { get; set; } = true;

        [JsonIgnore]
        public Status Status { get; set; } = Status.Disconnected;

        [JsonIgnore]
        public double EffectiveRequestsFPS { get; set; }

        // What the hardware can do
        [JsonIgnore] public virtual bool SupportsTouch => true;
        [JsonIgnore] public virtual bool RequireDriver => false;
        [JsonIgnore] public virtual bool CanAttachToASpecificId => false;
        [JsonIgnore] public virtual bool HasHardwareLEDs => false;
        [JsonIgnore] public virtual bool HardwareLEDsConfigurable => false;
        [JsonIgnore] public virtual bool UseVirtualBrightness => false;
        [JsonIgnore] public virtual bool CanShift => false;
        [JsonIgnore] public virtual bool ForceRender => false;
        [JsonIgnore] public virtual bool CanDoPartialDraws => false;
        [JsonIgnore] public virtual string PartialDrawsExplanation => null;
        [JsonIgnore] public virtual bool CanCompressFrames => false;
        [JsonIgnore] public virtual string CompressionExplanation => null;
        [JsonIgnore] public virtual bool IsLedsSupported => HasHardwareLEDs;
        [JsonIgnore] public virtual int MaximumSupportedFramerate => 60;
        [JsonIgnore] public virtual int MaxBrightness => 100;
        [JsonIgnore] public virtual int BrightnessSteps { get => MaxBrightness; set { } }
        [JsonIgnore] public virtual int LedsUpdateDivisor => 1;
        [JsonIgnore] public virtual bool IsFixedOrientationLegacy { get; set; }

        /// <summary>The rotation given by the device's definition is locked (the user does not change it).</summary>
        [JsonIgnore] public bool IsFixedOrientation { get; set; }

        /// <summary>Made by a device definition: its values (rotation, pixel ratio) stand over the saved ones.</summary>
        [JsonIgnore] public bool ForceDefaults { get; set; }

        /// <summary>Family of the screen, one device list for each; null for the screens that have only one.</summary>
        public virtual string SubFamilyId => null;

        // Connection
        public bool AttachToSpecificId { get; set; }
        public string RequestedId { get; set; }
        public virtual bool EnableTouch { get; set; } = true;
        public bool TouchModeAuto { get; set; } = true;
        public TouchMode TouchMode { get; set; }

        /// <summary>Frames per second at most (0: no limit).</summary>
        public virtual int RefreshRateLimit { get; set; } = 30;

        // Picture
        public bool Portrait { get; set; }
        public bool FlipDisplay { get; set; }

        /// <summary>The orientation that Portrait and FlipDisplay (a 180 degree turn) give.</summary>
        [JsonIgnore]
        public ScreenRotation ScreenRotation
        {
            get => Portrait ? (FlipDisplay ? ScreenRotation.PortraitReversed : ScreenRotation.Portrait) : (FlipDisplay ? ScreenRotation.LandscapeReversed : ScreenRotation.Landscape);
            set
            {
                Portrait = value == ScreenRotation.Portrait || value == ScreenRotation.PortraitReversed;
                FlipDisplay = value == ScreenRotation.LandscapeReversed || value == ScreenRotation.PortraitReversed;
            }
        }

        /// <summary>Each device instance and render target keeps its own last shown screen of a dashboard.</summary>
        public bool SaveLastScreens { get; set; } = true;
        public bool EnableDithering { get; set; }

        /// <summary>False for the screens whose settings page hides the dithering option.</summary>
        [JsonIgnore]
        public bool ShowDithering { get; set; } = true;

        /// <summary>False for the screens whose frame rate is fixed (their settings page hides the option).</summary>
        [JsonIgnore]
        public bool CanChangeFramerate { get; set; } = true;
        public bool EnablePartialDraws { get; set; }
        public bool EnableCompression { get; set; }
        public double RenderPixelRatio { get; set; } = 1;
        public int Contrast { get; set; } = 100;
        public int Brightness { get; set; } = 100;
        private IntBrightnessPreset brightnessPreset;

        /// <summary>Made on first use, at full brightness of the screen's range.</summary>
        public IntBrightnessPreset BrightnessPreset
        {
            get => brightnessPreset ?? (brightnessPreset = new IntBrightnessPreset(MaxBrightness, MaxBrightness, () => TriggerPropertyChanged(nameof(BrightnessPreset))));
            set => brightnessPreset = value;
        }
        public int LeftRightShift { get; set; }
        public int TopBottomShift { get; set; }
        public ScreenMargin ScreenMargin { get; set; } = new ScreenMargin();

        // Dashboards
        public DashboardSelection CurrentDashboard { get; set; } = new DashboardSelection();
        public bool UseIdleMode { get; set; }
        public bool DisableWhenNotPlaying { get; set; }
        public bool UseIdleDashboard { get; set; }
        public DashboardSelection CurrentIdleDashboard { get; set; } = new DashboardSelection();
        public bool UseOverlayDashboard { get; set; }
        public DashboardSelection CurrentOverlayDashboard { get; set; } = new DashboardSelection();
        public bool SplitScreen { get; set; }
        public bool PrimarySplitTopLeft { get; set; } = true;
        public int PrimarySplitSize { get; set; }
        public Color SplitLineColor { get; set; } = Color.Transparent;
        public DashboardSelection SplitDashboard { get; set; } = new DashboardSelection();
        public DashPlaylistSettings DashPlaylistSettings { get; set; } = new DashPlaylistSettings();

        [JsonIgnore]
        public DashPlaylistManager DashPlaylistManager { get; set; }

        // LEDs
        public virtual int HardwareLEDs { get; set; }

        [JsonIgnore]
        public bool HasLeds => HasHardwareLEDs && HardwareLEDs > 0;

        /// <summary>The LED engine that computes the screen's own LEDs; set by the LED engine (DataPlugins/RGBDriver) when it drives them.</summary>
        [JsonIgnore]
        public IBitmapDisplayLedsDriver LedsDriver { get; set; }

        /// <summary>LED colours set from outside (a device's LED module) when the screen has no LED engine of its own.</summary>
        [JsonIgnore]
        public Color[] ExternalLedsControllerData { get; set; }
    }

    /// <summary>What BitmapDisplayBase asks of a screen's LED engine: the colours of its LEDs now.</summary>
    public interface IBitmapDisplayLedsDriver
    {
        Color[] GetResult();
    }
}
