/*
 * Keeps a ListBox's selection and a bindable ObservableCollection in step in both directions.
 * SelectionChanged on the list box adds and removes items in SelectedItems. Changes to the
 * collection are forwarded to the list box's own SelectedItems list through a handler that is
 * moved whenever the property gets a new collection. Contains checks on both sides stop an item
 * from being added or removed twice when one side's update echoes back from the other.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace TaltaZa.WPF.Behaviors
{
    public class MultiSelectBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// The metadata default is a single collection instance that every behavior would share,
        /// which is why the constructor assigns a fresh one.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems"
                                        , typeof(ObservableCollection<object>)
                                        , typeof(MultiSelectBehavior)
                                        , new PropertyMetadata(new ObservableCollection<object>(), OnSelectedItemsPropertyChanged));

        /// <summary>
        /// True only while SelectionChanged is copying into SelectedItems, so selection events
        /// raised by that copy are ignored.
        /// </summary>
        bool updatingListBox;

        private static void OnSelectedItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Moves the collection-changed handler from the old collection to the new one; a null
            // on either side fails the type test and is skipped.
            NotifyCollectionChangedEventHandler notifyCollectionChangedEventHandler = ((MultiSelectBehavior)d).SelectedItems_CollectionChanged;

            if (e.OldValue is ObservableCollection<object>)
            {
                (e.OldValue as ObservableCollection<object>).CollectionChanged -= notifyCollectionChangedEventHandler;
            }
            if (e.NewValue is ObservableCollection<object>)
            {
                (e.NewValue as ObservableCollection<object>).CollectionChanged += notifyCollectionChangedEventHandler;
            }
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            MultiSelectBehavior_CollectionChanged(this, args);
        }

        private static void MultiSelectBehavior_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Does nothing until the behavior is attached to a list box.
            if (sender is MultiSelectBehavior && (sender as MultiSelectBehavior).AssociatedObject != null)
            {
                IList selectedItems = (sender as MultiSelectBehavior).AssociatedObject.SelectedItems;
                // Only OldItems and NewItems are read, so a change event carrying neither leaves
                // the list box selection as it is.
                if (e.OldItems != null)
                {
                    foreach (object oldItem in e.OldItems)
                    {
                        if (selectedItems.Contains(oldItem))
                            selectedItems.Remove(oldItem);
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (object newItem in e.NewItems)
                    {
                        if (!selectedItems.Contains(newItem))
                            selectedItems.Add(newItem);
                    }
                }
            }
        }

        public MultiSelectBehavior()
        {
            // Assigning here raises the property callback, which subscribes to this instance's own
            // collection.
            SelectedItems = new ObservableCollection<object>();
        }

        public ObservableCollection<object> SelectedItems
        {
            get { return (ObservableCollection<object>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
        }

        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Blocks re-entry while this handler is updating SelectedItems.
            if (updatingListBox)
                return;

            updatingListBox = true;

            // Removals run first, then additions; the Contains checks keep items the collection
            // already holds from being duplicated.
            foreach (object removedItem in e.RemovedItems)
            {
                if (SelectedItems.Contains(removedItem))
                    SelectedItems.Remove(removedItem);
            }

            foreach (object addedItem in e.AddedItems)
            {
                if (!SelectedItems.Contains(addedItem))
                    SelectedItems.Add(addedItem);
            }

            updatingListBox = false;
        }
    }
}
