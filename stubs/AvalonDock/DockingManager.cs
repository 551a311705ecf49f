// Stand-in for AvalonDock's DockingManager (outside library, not served): the docking host control, with
// the theme that the parts set and the floating windows (the panes torn out into windows of their own)
// that they enable and disable.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AvalonDock.Controls;
using AvalonDock.Themes;

[assembly: System.Windows.Markup.XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock")]

namespace AvalonDock
{
    public class DockingManager : Control
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register(nameof(Theme), typeof(Theme), typeof(DockingManager), new PropertyMetadata(null));

        private readonly List<LayoutFloatingWindowControl> floatingWindows = new List<LayoutFloatingWindowControl>();

        public Theme Theme
        {
            get => (Theme)GetValue(ThemeProperty);
            set => SetValue(ThemeProperty, value);
        }

        /// <summary>The parts give the manager no panes to float, so this stand-in has none open.</summary>
        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows => floatingWindows.ToArray();
    }
}
