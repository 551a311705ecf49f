using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    /// <summary>
    /// Expander with the program's look; its style is looked up by this type.
    /// </summary>
    public class SHExpander : Expander
    {
        static SHExpander()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHExpander), new FrameworkPropertyMetadata(typeof(SHExpander)));
        }
    }
}
