/*
 * Extends the blink delay with separate on and off delays and a flag, so implementers hold both
 * single and dual timing values.
 */
namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    public interface ILed_DualTimingBlink : ILed_Blink
    {
        int OffDelay { get; set; }
        int OnDelay { get; set; }
        bool DualBlinkTimingEnabled { get; set; }
    }
}
