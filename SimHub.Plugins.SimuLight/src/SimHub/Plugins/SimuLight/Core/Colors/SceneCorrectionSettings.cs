using Newtonsoft.Json;
using PropertyChanged;
using System.ComponentModel;
using System.Windows;
using TaltaZa;

namespace SimHub.Plugins.SimuLight.Core.Colors
{
    /// <summary>
    /// Defines whether to apply light scene corrections or dark scene corrections.
    /// </summary>
    public enum DarkModeSelection
    {
        /// <summary>
        /// Applies light scene corrections
        /// </summary>
        Light,

        /// <summary>
        /// Applies dark scene corrections
        /// </summary>
        Dark,

        /// <summary>
        /// Automatically applies light scene corrections or dark scene corrections depending on last captured luminosity. If luminosity is beyong <see cref="SceneCorrectionSettings.DarkModeTrigger"/> threshold, light scene corrections are applied ; if not, dark scene corrections are applied.
        /// </summary>
        Auto,
    }

    /// <summary>
    /// Scene correction settings shared between light devices
    /// </summary>
    public class SceneCorrectionSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Defines whether to apply light scene corrections or dark scene corrections.
        /// </summary>
        public DarkModeSelection DarkModeSelection
        {
            get { return darkModeSelection; }
            // Raises the change event only on a real change, so listeners are not notified for
            // repeated identical values.
            set { if (darkModeSelection == value) return; darkModeSelection = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(DarkModeSelection))); }
        }
        /// <summary>
        /// Defaults to Light, the first enum member.
        /// </summary>
        private DarkModeSelection darkModeSelection;

        /// <summary>
        /// Defines the trigger to switch from light mode to dark mode using <see cref="DarkModeSelection.Auto"/>.
        /// </summary>
        public int DarkModeTrigger
        {
            get { return darkModeTrigger; }
            set { if (darkModeTrigger == value) return; darkModeTrigger = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(DarkModeTrigger))); }
        }

        /// <summary>
        /// Threshold against captured luminosity for Auto mode; starts at 15.
        /// </summary>
        private int darkModeTrigger = 15;

        /// <summary>
        /// Applied to captured luminosity before passing it to light devices, to increase or reduce globally the final brightness.
        /// </summary>
        public double GlobalBrightness
        {
            get { return globalBrightness; }
            // Unchanged values raise no event.
            set { if (value == globalBrightness) return; globalBrightness = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(GlobalBrightness))); }
        }
        /// <summary>
        /// Percentage; 100 applies no global scaling.
        /// </summary>
        private double globalBrightness = 100;

        /// <summary>
        /// Gets scene correction settings applied in light mode.
        /// </summary>
        public SceneCorrection LightSceneCorrection { get; } = new SceneCorrection();

        /// <summary>
        /// Gets scene correction settings applied in dark mode.
        /// </summary>
        public SceneCorrection DarkSceneCorrection { get; } = new SceneCorrection();

        /// <summary>
        /// Whether to apply light scene or dark scene correction settings.
        /// </summary>
        [JsonIgnore]
        public bool IsDarkMode
        {
            get { return isDarkMode; }
            // The setter is internal so only this assembly decides the current mode.
            internal set { if (isDarkMode == value) return; isDarkMode = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDarkMode))); }
        }
        private bool isDarkMode;

        /// <summary>
        /// Whether to suspend lights when monitor is off.
        /// </summary>
        public bool SuspendLightsWhenMonitorIsOff
        {
            get { return suspendLightsWhenMonitorIsOff; }
            set { if (suspendLightsWhenMonitorIsOff == value) return; suspendLightsWhenMonitorIsOff = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(SuspendLightsWhenMonitorIsOff))); }
        }
        /// <summary>
        /// Suspending lights when the monitor is off is on by default.
        /// </summary>
        bool suspendLightsWhenMonitorIsOff = true;


        internal DColor ApplyGlobalBrightness(DColor color)
        {
            // Same percentage-to-factor rule as scene brightness: 80 scales by 0.8. No range is
            // enforced here.
            return color.Scale(GlobalBrightness / 100);
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
