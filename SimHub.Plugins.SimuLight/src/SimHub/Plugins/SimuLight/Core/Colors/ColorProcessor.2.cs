/*
 * Turns one capture area's current color into the final output color. It first picks the light or
 * dark scene correction from the scene luminosity. If that correction's LuminosityGamma is not 1,
 * it reshapes HSL luminosity. It then runs the filters, the brightness scalings and the output
 * gamma, in that order. The output gamma runs last, so it bends the already scaled value. Each
 * call also writes scene.IsDarkMode, which other readers of the scene settings will see.
 */
using ACToolsUtilities;
using PropertyChanged;
using Simhub.Plugins.SimuLight.Models;

namespace Simhub.Plugins.SimuLight.Core.Colors
{
    [AddINotifyPropertyChangedInterface]
    public class ColorProcessor
    {
        /// <summary>
        /// This is a single curve reused across calls and areas, and it is retuned to the chosen
        /// correction's gamma before each use.
        /// </summary>
        GammaCurve LuminosityGammaCurve = new GammaCurve();

        public System.Windows.Media.Color Process(CaptureArea area, double sceneLuminosity, SceneCorrectionSettings scene, ColorCorrectionSettings colorCorrecion)
        {
            DColor currentColor = new DColor(area.CurrentColor);
            UpdateDarkMode(sceneLuminosity, scene);
            var sceneCorrection = !scene.IsDarkMode ? scene.LightSceneCorrection : scene.DarkSceneCorrection;

            if(sceneCorrection.LuminosityGamma != 1)
            {
                HSLColor hsl = new HSLColor((int)currentColor.R, (int)currentColor.G, (int)currentColor.B);

                if (sceneCorrection.LuminosityGamma != 1)
                {
                    // The second argument here is 240, while ProcessGamma passes 255.
                    LuminosityGammaCurve.SetGamma(sceneCorrection.LuminosityGamma, 240);
                    hsl.Luminosity = LuminosityGammaCurve.Gamma(hsl.Luminosity);
                }
                currentColor = hsl.ToDoubleColor();
            }

            currentColor = colorCorrecion.ApplyGrayLevel(currentColor); //Фильтры
            currentColor = colorCorrecion.ApplyMinimum(currentColor);
            currentColor = colorCorrecion.ApplyBrightness(currentColor);

            currentColor = scene.ApplyGlobalBrightness(currentColor); //Сцены
            currentColor = sceneCorrection.ApplyBrightness(currentColor);

            currentColor = colorCorrecion.ProcessGamma(currentColor);
            return currentColor.ToMediaColor();
        }

        /// <summary>
        /// Light and Dark force the mode. Auto compares the luminosity with DarkModeTrigger, so
        /// with a trigger of 15 a luminosity of 10 selects dark mode and 15 selects light.
        /// </summary>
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
                    scene.IsDarkMode = sceneLuminosity < scene.DarkModeTrigger;
                    break;
            }
        }
    }
}
