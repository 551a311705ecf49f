/*
 * Wraps a sequence of values as selectable items and keeps their selection in step by a string
 * key. The constructor marks as selected each item whose key equals the given value, and it
 * subscribes to each item's IsSelectedChanged. When an item reports a change, the handler updates
 * the other items and passes the key to the callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace GameReaderCommon.Launcher.Default
{
    public class RadioButtonListAdapter<T> : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public RadioButtonListAdapter(IEnumerable<T> values, Func<T, string> keySelector, string selectedValue, Action<string> selectedValueChanged)
        {
            if (values != null)
            {
                // The starting selection compares keys, not values, so several items start
                // selected if they share the key.
                Items = values.Select(i => new RadioButtonListAdapterItem<T>(i, keySelector(i) == selectedValue)).ToList();
                foreach (var item in Items)
                {
                    item.IsSelectedChanged += I_IsSelectedChanged;
                }
            }
            else Items = new List<RadioButtonListAdapterItem<T>>();
            KeySelector = keySelector;
            SelectedKey = selectedValue;
            SelectedValueChanged = selectedValueChanged;
        }

        /// <summary>
        /// When the sender is now selected, every item is re-marked by key equality. Items with the
        /// same key stay selected and all others are cleared. The callback fires even when the
        /// sender was deselected, and it receives that item's key.
        /// </summary>
        private void I_IsSelectedChanged(object sender, EventArgs e)
        {
            var item = sender as RadioButtonListAdapterItem<T>;
            var key = KeySelector(item.Value);

            if (item.IsSelected)
            {
                foreach (var i in Items)
                {
                    i.IsSelected = KeySelector(i.Value) == key;
                }
            }
            SelectedValueChanged?.Invoke(key);


        }

        public IEnumerable<RadioButtonListAdapterItem<T>> Items { get; }

        public Func<T, string> KeySelector { get; }

        /// <summary>
        /// This holds the constructor's value and is not updated when the selection changes.
        /// </summary>
        public string SelectedKey { get; }

        public Action<string> SelectedValueChanged { get; }

        /// <summary>
        /// Counts by enumerating Items on each access.
        /// </summary>
        public int ItemsCount => Items.Count();
    }
}
