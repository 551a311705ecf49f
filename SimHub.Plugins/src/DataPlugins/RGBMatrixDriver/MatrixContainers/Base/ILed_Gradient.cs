/*
 * Gradient LED settings: start and end colours, flags for applying to all LEDs and for LED
 * dimming, plus the inherited right-to-left flag.
 */
using System.Drawing;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    public interface ILed_Gradient : ILed_RightToLeft
    {
        Color StartColor { get; set; }
        Color EndColor { get; set; }
        bool GradientOnAll { get; set; }
        bool UseLedDimming { get; set; }
    }
}
