/*
 * Turns one capture area's current colour into its final LED colour through a fixed chain: pick
 * dark or light mode, apply that mode's luminosity gamma in HSL space, then grey level, minimum
 * floor, three brightness stages and the per-channel gamma last.
 */
using System.ComponentModel;
using System.Windows.Media;
using SimHub.Plugins.SimuLight.Models;
using SimHub.Plugins.UI;
using TaltaZa;

namespace SimHub.Plugins.SimuLight.Core.Colors
{
    public class ColorProcessor : INotifyPropertyChanged
    {
        public Color Process(CaptureArea area, double sceneLuminosity, SceneCorrectionSettings scene, ColorCorrectionSettings colorCorrecion)
        {
            var color = new DColor(area.CurrentColor);

            // Writes IsDarkMode onto the scene settings object itself, so every caller sharing it
            // sees the mode picked for this call.
            UpdateDarkMode(sceneLuminosity, scene);

            var sceneCorrection = scene.IsDarkMode ? scene.DarkSceneCorrection : scene.LightSceneCorrection;
            
            if (sceneCorrection.LuminosityGamma != 1)
            {
                // Channels are truncated to int for the HSL conversion, and this whole branch is
                // skipped when the gamma is exactly 1.
                var hslColor = new HSLColor((int)color.R, (int)color.G, (int)color.B);
                if (sceneCorrection.LuminosityGamma != 1)
                {
                    LuminosityGammaCurve.SetGamma(sceneCorrection.LuminosityGamma, 240);
                    hslColor.Luminosity = LuminosityGammaCurve.Gamma(hslColor.Luminosity);
                }
                color = hslColor.ToDoubleColor();
            }

            color = colorCorrecion.ApplyGrayLevel(color);
            
            // The floor comes before the brightness and gamma steps, so those steps act on the
            // raised value.
            color = colorCorrecion.ApplyMinimum(color);

            color = colorCorrecion.ApplyBrightness(color);

            color = scene.ApplyGlobalBrightness(color);

            color = sceneCorrection.ApplyBrightness(color);

            color = colorCorrecion.ProcessGamma(color);
            
            return color.ToMediaColor();
        }

        private static void UpdateDarkMode(double sceneLuminosity, SceneCorrectionSettings scene)
        {
            switch (scene.DarkModeSelection)
            {
                case DarkModeSelection.Light:
                    scene.IsDarkMode = false;
                    break;
                case DarkModeSelection.Dark:
                    scene.IsDarkMode = true;
                    break;
                case DarkModeSelection.Auto:
                    // Strict comparison: with a trigger of 50, luminosity 49.9 selects dark and
                    // exactly 50 selects light. Selections other than the three listed leave
                    // IsDarkMode unchanged.
                    scene.IsDarkMode = sceneLuminosity < scene.DarkModeTrigger;
                    break;
            }
        }

        private GammaCurve LuminosityGammaCurve = new GammaCurve();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
