/*
 * A templated WPF control that holds one WidgetItem for its template to bind to, using the same
 * registration pattern as the layer repetitions tip.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    internal class ItemTipWidgetScreenLock : Control
    {
        public static readonly DependencyProperty WidgetItemProperty;

        public WidgetItem WidgetItem
        {
            get => (WidgetItem)GetValue(WidgetItemProperty);
            set => SetValue(WidgetItemProperty, value);
        }

        static ItemTipWidgetScreenLock()
        {
            // The default is null, so the template must cope with no item until a binding or
            // caller sets one.
            WidgetItemProperty = DependencyProperty.Register("WidgetItem", typeof(WidgetItem), typeof(ItemTipWidgetScreenLock), new PropertyMetadata(null));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ItemTipWidgetScreenLock), new FrameworkPropertyMetadata(typeof(ItemTipWidgetScreenLock)));
        }
    }
}
