/*
 * Custom control that exposes a KeyboardEmulationMap through a WPF dependency property for
 * binding; the static constructor redirects its default style key to its own type, so its template
 * comes from a theme style keyed by KeyMapIDUI.
 */
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    public class KeyMapIDUI : Control
    {
        public static readonly DependencyProperty KeyboardEmulationMapProperty = DependencyProperty.Register("KeyboardEmulationMap", typeof(KeyboardEmulationMap), typeof(KeyMapIDUI), new PropertyMetadata(null));

        static KeyMapIDUI()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyMapIDUI), new FrameworkPropertyMetadata(typeof(KeyMapIDUI)));
        }

        public KeyboardEmulationMap KeyboardEmulationMap
        {
            get
            {
                return (KeyboardEmulationMap)GetValue(KeyboardEmulationMapProperty);
            }
            set
            {
                SetValue(KeyboardEmulationMapProperty, value);
            }
        }
    }
}
