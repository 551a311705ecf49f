/*
 * Custom control that exposes a VirtualButtonMap, under the name InputMap, through a WPF
 * dependency property; the static constructor redirects its default style key to its own type, so
 * its template comes from a theme style keyed by VirtualButtonIDUI.
 */
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    public class VirtualButtonIDUI : Control
    {
        public static readonly DependencyProperty InputMapProperty = DependencyProperty.Register("InputMap", typeof(VirtualButtonMap), typeof(VirtualButtonIDUI), new PropertyMetadata(null));

        static VirtualButtonIDUI()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(VirtualButtonIDUI), new FrameworkPropertyMetadata(typeof(VirtualButtonIDUI)));
        }


        public VirtualButtonMap InputMap
        {
            get
            {
                return (VirtualButtonMap)GetValue(InputMapProperty);
            }
            set
            {
                SetValue(InputMapProperty, value);
            }
        }
    }
}
