/*
 * Label that takes its whole appearance from its own default style, which the static constructor
 * registers for this type.
 */
namespace SimHub.Plugins.Styles
{
    using System.Windows;
    using System.Windows.Controls;

    public class SHWrapLabel : Label
    {
        static SHWrapLabel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHWrapLabel), new FrameworkPropertyMetadata(typeof(SHWrapLabel)));
        }
    }
}
