using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Windows;
using System.Windows.Controls;
using GroupItem = SimHub.Plugins.OutputPlugins.GraphicalDash.Models.GroupItem;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// The tip a group shows in the editor's item tree: its children's alignment.
    /// </summary>
    internal class ItemTipGroupAlign : Control
    {
        public static readonly DependencyProperty GroupItemProperty;

        public GroupItem GroupItem
        {
            get => (GroupItem)GetValue(GroupItemProperty);
            set => SetValue(GroupItemProperty, value);
        }

        static ItemTipGroupAlign()
        {
            GroupItemProperty = DependencyProperty.Register("GroupItem", typeof(GroupItem), typeof(ItemTipGroupAlign), new PropertyMetadata(null));
            // The look comes from a default style keyed on this type. A Control with no template
            // draws nothing, so a matching style must exist.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ItemTipGroupAlign), new FrameworkPropertyMetadata(typeof(ItemTipGroupAlign)));
        }
    }
}
