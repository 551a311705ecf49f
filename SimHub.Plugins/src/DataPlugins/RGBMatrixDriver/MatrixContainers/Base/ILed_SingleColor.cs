/*
 * Declares one settable System.Drawing Color for single-colour LED containers.
 */
using System.Drawing;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    public interface ILed_SingleColor
    {
        Color Color { get; set; }
    }
}
