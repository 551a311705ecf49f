/*
 * Adds BlinkEnabled to the dual-timing settings; ILed_Blink is reached both directly and through
 * ILed_DualTimingBlink.
 */
namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    public interface ILed_SwitchableDualTimingBlink : ILed_DualTimingBlink, ILed_Blink
    {
        bool BlinkEnabled { get; set; }
    }
}
