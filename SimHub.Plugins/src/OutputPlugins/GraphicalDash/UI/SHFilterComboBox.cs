using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Editable combo box whose list narrows to the items that OnFilter lets through for the text
    /// typed; an item no handler decides on stays shown.
    /// </summary>
    public class SHFilterComboBox : ComboBox
    {
        public class FilterEventArgs : EventArgs
        {
            public FilterEventArgs(object value, string input)
            {
                Value = value;
                Input = input;
            }

            public object Value { get; }

            public string Input { get; }

            public bool Show { get; set; } = true;
        }

        public event EventHandler<FilterEventArgs> OnFilter;

        private bool selecting;

        public SHFilterComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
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
        }
    }
}
