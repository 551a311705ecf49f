using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Common base of the output header controls, each of which takes its look from the theme
    /// style keyed by its own type.
    /// </summary>
    public class OutputHeaderBase : Control
    {
    }
}
