/*
 * Custom control that exposes a ButtonInputMap through a WPF dependency property for binding; the
 * static constructor points its default style key at its own type, so its template comes from a
 * theme style keyed by ButtonIDUI.
 */
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    public class ButtonIDUI : Control
    {
        public static readonly DependencyProperty InputMapProperty = DependencyProperty.Register("InputMap", typeof(ButtonInputMap), typeof(ButtonIDUI), new PropertyMetadata(null));

        static ButtonIDUI()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonIDUI), new FrameworkPropertyMetadata(typeof(ButtonIDUI)));
        }


        public ButtonInputMap InputMap
        {
            get
            {
                return (ButtonInputMap)GetValue(InputMapProperty);
            }
            set
            {
                SetValue(InputMapProperty, value);
            }
        }
    }
}
