using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Editable combo box whose typed text filters the items: OnFilter is asked for each item.
    /// </summary>
    public class SHFilterComboBox : ComboBox
    {
        public class FilterEventArgs : EventArgs
        {
            public object Value { get; set; }

            public string Input { get; set; }

            /// <summary>
            /// Items stay shown unless a handler says otherwise.
            /// </summary>
            public bool Show { get; set; } = true;
        }

        public event EventHandler<FilterEventArgs> OnFilter;

        public SHFilterComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The text of the picked item shows every item again.
            var input = SelectedItem != null && Text == GetItemText(SelectedItem) ? "" : Text ?? "";
            Items.Filter = string.IsNullOrEmpty(input) ? null : (Predicate<object>)(item =>
            {
                var args = new FilterEventArgs { Value = item, Input = input };
                OnFilter?.Invoke(this, args);
                return args.Show;
            });
            if (IsKeyboardFocusWithin && !string.IsNullOrEmpty(input))
            {
                IsDropDownOpen = true;
            }
        }

        private string GetItemText(object item)
        {
            if (string.IsNullOrEmpty(DisplayMemberPath))
            {
                return item?.ToString();
            }

            return item?.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
        }
    }
}
