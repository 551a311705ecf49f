/*
 * Defines a templated WPF control that exposes a GDashItemBindingBase through a dependency
 * property, so a style or template can bind to it.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    internal class RefreshRateTip : Control
    {

        /// <summary>
        /// The default value is null, so templates must handle a tip with no binding assigned.
        /// </summary>
        public static readonly DependencyProperty GDashItemBindingBaseProperty = DependencyProperty.Register(nameof(GDashItemBindingBase), typeof(GDashItemBindingBase), typeof(RefreshRateTip), new PropertyMetadata(null));

        public GDashItemBindingBase GDashItemBindingBase
        {
            get => (GDashItemBindingBase)GetValue(GDashItemBindingBaseProperty);
            set => SetValue(GDashItemBindingBaseProperty, value);
        }


        /// <summary>
        /// Overriding the default style key makes WPF look up a theme style keyed by this type
        /// rather than inheriting Control's style.
        /// </summary>
        static RefreshRateTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RefreshRateTip), new FrameworkPropertyMetadata(typeof(RefreshRateTip)));
        }
    }
}
