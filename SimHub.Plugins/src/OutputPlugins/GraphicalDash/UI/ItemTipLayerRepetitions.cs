/*
 * A templated WPF control that holds one Layer for its template to bind to; the static constructor
 * registers that property as a dependency property.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    internal class ItemTipLayerRepetitions : Control
    {
        public static readonly DependencyProperty GDashItemBindingBaseProperty;

        public Layer GDashItemBindingBase
        {
            get => (Layer)GetValue(GDashItemBindingBaseProperty);
            set => SetValue(GDashItemBindingBaseProperty, value);
        }

        static ItemTipLayerRepetitions()
        {
            GDashItemBindingBaseProperty = DependencyProperty.Register("GDashItemBindingBase", typeof(Layer), typeof(ItemTipLayerRepetitions), new PropertyMetadata(null));
            // Makes WPF look up a style keyed by this type; without it the control gets no
            // template of its own and renders nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ItemTipLayerRepetitions), new FrameworkPropertyMetadata(typeof(ItemTipLayerRepetitions)));
        }
    }
}
