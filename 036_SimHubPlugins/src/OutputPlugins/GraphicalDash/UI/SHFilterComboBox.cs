using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
<<<<<<< HEAD
    /// Editable combo box whose list narrows to the items that OnFilter lets through for the text
    /// typed; an item no handler decides on stays shown.
=======
    /// Editable combo box whose typed text filters the items: OnFilter is asked for each item.
>>>>>>> core1
    /// </summary>
    public class SHFilterComboBox : ComboBox
    {
        public class FilterEventArgs : EventArgs
        {
<<<<<<< HEAD
            public FilterEventArgs(object value, string input)
            {
                Value = value;
                Input = input;
            }

            public object Value { get; }

            public string Input { get; }

=======
            public object Value { get; set; }

            public string Input { get; set; }

            /// <summary>
            /// Items stay shown unless a handler says otherwise.
            /// </summary>
>>>>>>> core1
            public bool Show { get; set; } = true;
        }

        public event EventHandler<FilterEventArgs> OnFilter;

<<<<<<< HEAD
        private bool selecting;

=======
>>>>>>> core1
        public SHFilterComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
<<<<<<< HEAD
            StaysOpenOnEdit = true;
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            selecting = true;
            try
            {
                base.OnSelectionChanged(e);
            }
            finally
            {
                selecting = false;
            }
        }

        /// <summary>
        /// Text written by picking an item shows the whole list again; typed text filters it.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (selecting)
            {
                Items.Filter = null;
                return;
            }

            string input = Text ?? "";
            Items.Filter = item =>
            {
                var args = new FilterEventArgs(item, input);
                OnFilter?.Invoke(this, args);
                return args.Show;
            };

            if (IsKeyboardFocusWithin && !IsDropDownOpen)
                IsDropDownOpen = true;
=======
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
>>>>>>> core1
        }
    }
}
