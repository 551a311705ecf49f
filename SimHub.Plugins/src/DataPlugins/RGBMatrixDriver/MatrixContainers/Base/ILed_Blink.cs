/*
 * Declares the settable blink delay that every blink-capable LED contract inherits.
 */
namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    public interface ILed_Blink
    {
        int BlinkDelay { get; set; }
    }
}
