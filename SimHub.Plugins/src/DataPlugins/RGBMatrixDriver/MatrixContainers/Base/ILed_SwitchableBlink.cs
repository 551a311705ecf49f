/*
 * Adds a settable BlinkEnabled flag beside the inherited blink delay.
 */
namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    public interface ILed_SwitchableBlink : ILed_Blink
    {
        bool BlinkEnabled { get; set; }
    }
}
