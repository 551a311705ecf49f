/*
 * Content-less control whose appearance is defined entirely by the default style keyed to its own
 * type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles;

public class SHSectionSeparator : Control
{
    static SHSectionSeparator()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHSectionSeparator),
                new FrameworkPropertyMetadata(typeof(SHSectionSeparator)));
    }
}
