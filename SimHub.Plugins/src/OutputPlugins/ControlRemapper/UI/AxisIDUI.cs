/*
 * Custom control that exposes an AxisMap through a WPF dependency property so templates and
 * bindings can use it; the static constructor points its default style key at its own type, so its
 * look comes from a theme style keyed by AxisIDUI.
 */
using OxyPlot;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    public class AxisIDUI : Control
    {
        public static readonly DependencyProperty AxisMapProperty = DependencyProperty.Register("AxisMap", typeof(AxisMap), typeof(AxisIDUI), new PropertyMetadata(null));

        static AxisIDUI()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AxisIDUI), new FrameworkPropertyMetadata(typeof(AxisIDUI)));
        }

        public AxisMap AxisMap
        {
            get
            {
                return (AxisMap)GetValue(AxisMapProperty);
            }
            set
            {
                SetValue(AxisMapProperty, value);
            }
        }
    }
}
