using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    /// <summary>
    /// Titled settings section; its look comes from the default style keyed to this type.
    /// </summary>
    public class SHSection : ContentControl
    {
        static SHSection()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHSection), new FrameworkPropertyMetadata(typeof(SHSection)));
        }
    }
}
