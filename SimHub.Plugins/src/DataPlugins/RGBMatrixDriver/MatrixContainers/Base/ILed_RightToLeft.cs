/*
 * Declares one settable RightToLeft flag, which the gradient contract inherits.
 */
namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    public interface ILed_RightToLeft
    {
        bool RightToLeft { get; set; }
    }
}
