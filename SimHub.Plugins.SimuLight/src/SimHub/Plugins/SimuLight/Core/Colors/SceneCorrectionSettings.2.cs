/*
 * Holds the scene-level settings: how dark mode is chosen, a global brightness percentage, and
 * separate light and dark corrections. ColorProcessor reads these settings and also writes
 * IsDarkMode into them.
 */
using ACToolsUtilities;
using Newtonsoft.Json;
using PropertyChanged;

namespace Simhub.Plugins.SimuLight.Core.Colors
{
    public enum DarkModeSelection
    {
        Light,
        Dark,
        Auto
    }

    [AddINotifyPropertyChangedInterface]
    public class SceneCorrectionSettings
    {
        public DarkModeSelection DarkModeSelection { get; set; } = DarkModeSelection.Auto;
        public int DarkModeTrigger { get; set; } = 15;

        public double GlobalBrightness { get; set; } = 100;

        /// <summary>
        /// Both corrections are getter-only, so their instances stay fixed and only their
        /// properties change.
        /// </summary>
        public SceneCorrection LightSceneCorrection { get; } = new SceneCorrection();
        public SceneCorrection DarkSceneCorrection { get; } = new SceneCorrection();

        public bool SuspendLightsWhenMonitorIsOff { get; set; } = true;

        /// <summary>
        /// IsDarkMode is recomputed by ColorProcessor on each color, so it is left out of the JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsDarkMode { get; internal set; }



        internal DColor ApplyGlobalBrightness(DColor color)
        {
            return color.Scale(GlobalBrightness / 100);
        }
    }

    [AddINotifyPropertyChangedInterface]
    public class SceneCorrection
    {
        public double Brightness { get; set; } = 100;
        /// <summary>
        /// A value of 1 tells ColorProcessor to skip the HSL luminosity step entirely.
        /// </summary>
        public double LuminosityGamma { get; set; } = 1;


        internal DColor ApplyBrightness(DColor color)
        {
            return color.Scale(Brightness / 100);
        }
    }
}
