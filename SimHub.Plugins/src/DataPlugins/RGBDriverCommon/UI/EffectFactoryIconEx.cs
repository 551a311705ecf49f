/*
 * A lookless WPF control that carries a container factory in a bindable dependency property, so
 * its XAML template can draw an icon from that factory's data.
 */
using System.Windows;
using System.Windows.Controls;

using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.UI
{
    public class EffectFactoryIconEx : Control
    {
        public static readonly DependencyProperty RGBContainerFactoryProperty;
        static EffectFactoryIconEx()
        {
            // Defaults to null, so a template bound to this must cope with no factory being set.
            RGBContainerFactoryProperty = DependencyProperty.Register("RGBContainerFactory", typeof(RGBContainerFactory), typeof(EffectFactoryIconEx), new PropertyMetadata(null));
            // Points the default style lookup at this type so the theme's EffectFactoryIconEx
            // style is used; without it the control would get the plain Control style and show
            // nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EffectFactoryIconEx), new FrameworkPropertyMetadata(typeof(EffectFactoryIconEx)));
        }
        public RGBContainerFactory RGBContainerFactory
        {
            get { return (RGBContainerFactory)GetValue(RGBContainerFactoryProperty); }
            set { SetValue(RGBContainerFactoryProperty, value); }
        }
    }
}
