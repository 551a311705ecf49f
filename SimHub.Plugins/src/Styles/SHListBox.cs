/*
 * SHListBox adds styling properties, optional suppression of selection and an ItemMouseDoubleClick
 * event. Items opt in through the attached RouteEventsToListBox property. Setting it to true
 * subscribes the item's MouseDoubleClick, whose handler walks up the visual tree to the nearest
 * SHListBox and raises that list's event with the item as sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.Styles
{
    public static class ListBoxItemBehaviors
    {
        public static readonly DependencyProperty RouteEventsToListBoxProperty =
         DependencyProperty.RegisterAttached("RouteEventsToListBox", typeof(bool), typeof(ListBoxItemBehaviors),
         new UIPropertyMetadata(false, OnRouteEventsToListBoxChanged));

        public static bool GetRouteEventsToListBox(ListBoxItem listBoxItem)
        {
            return (bool)listBoxItem.GetValue(RouteEventsToListBoxProperty);
        }

        public static void SetRouteEventsToListBox(ListBoxItem listBoxItem, bool value)
        {
            listBoxItem.SetValue(RouteEventsToListBoxProperty, value);
        }

        /// <summary>
        /// Walks up the visual tree recursively and returns the nearest ancestor of type T, or null
        /// once it reaches the root without a match.
        /// </summary>
        private static T FindParent<T>(DependencyObject dependencyObject)
        where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(dependencyObject);

            if (parent == null)
                return null;

            var parentT = parent as T;
            return parentT ?? FindParent<T>(parent);
        }

        private static void itemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem item)
            {
                var listBox = FindParent<SHListBox>(item);
                // If the item is not inside an SHListBox, the double-click is dropped.
                listBox?.HandleDoubleClick(sender, e);
            }
        }

        private static void OnRouteEventsToListBoxChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var listBoxItem = depObj as ListBoxItem;
            if (listBoxItem == null)
                return;

            // Values that are not bool are ignored, so the subscription stays as it was.
            if (!(e.NewValue is bool))
                return;

            // The callback runs only when the value actually changes, so setting true twice does
            // not subscribe twice; setting false unsubscribes.
            if ((bool)e.NewValue)
                listBoxItem.MouseDoubleClick += itemMouseDoubleClick;
            else
                listBoxItem.MouseDoubleClick -= itemMouseDoubleClick;
        }
    }

    public class SHListBox : ListBox
    {
        public static readonly DependencyProperty DisableSelectionProperty;
        public static readonly DependencyProperty ItemsPaddingProperty;
        public static readonly DependencyProperty RemoveScrollProperty;

        static SHListBox()
        {
            DisableSelectionProperty = DependencyProperty.Register("DisableSelection", typeof(bool), typeof(SHListBox), new System.Windows.PropertyMetadata(false));
            // By default items get 2 units of padding above and below and none at the sides.
            ItemsPaddingProperty = DependencyProperty.Register("ItemsPadding", typeof(Thickness), typeof(SHListBox), new System.Windows.PropertyMetadata(new Thickness(0,2,0,2)));
            RemoveScrollProperty = DependencyProperty.Register("RemoveScroll", typeof(bool), typeof(SHListBox), new System.Windows.PropertyMetadata(false));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SHListBox), new FrameworkPropertyMetadata(typeof(SHListBox)));
        }

        public event MouseButtonEventHandler ItemMouseDoubleClick;

        public bool DisableSelection
        {
            get { return (bool)GetValue(DisableSelectionProperty); }
            set { SetValue(DisableSelectionProperty, value); }
        }

        public Thickness ItemsPadding
        {
            get { return (Thickness)GetValue(ItemsPaddingProperty); }
            set { SetValue(ItemsPaddingProperty, value); }
        }

        public bool RemoveScroll
        {
            get { return (bool)GetValue(RemoveScrollProperty); }
            set { SetValue(RemoveScrollProperty, value); }
        }

        /// <summary>
        /// Public so the attached behavior can forward item double-clicks; the sender passed on is
        /// the ListBoxItem, not the list.
        /// </summary>
        public void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ItemMouseDoubleClick?.Invoke(sender, e);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (DisableSelection)
            {
                // Every new selection is reset to -1, and the base method still runs so
                // SelectionChanged listeners see the event.
                SelectedIndex = -1;
            }
            base.OnSelectionChanged(e);
        }
    }
}
