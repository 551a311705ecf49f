/*
 * Holds a single WPF UserControl, given at construction and exposed through a read-only property.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    public class ControlContainer
    {
        public UserControl Control { get; }

        public ControlContainer(UserControl control)
        {
            this.Control = control;
        }
    }
}
