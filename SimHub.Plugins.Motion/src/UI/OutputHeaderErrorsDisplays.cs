/*
 * Subclass of OutputHeaderBase whose static constructor points the default style key at its own
 * type, so its own theme template is used.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    public class OutputHeaderErrorsDisplays : OutputHeaderBase
    {
        static OutputHeaderErrorsDisplays()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OutputHeaderErrorsDisplays), new FrameworkPropertyMetadata(typeof(OutputHeaderErrorsDisplays)));
        }
    }
}
