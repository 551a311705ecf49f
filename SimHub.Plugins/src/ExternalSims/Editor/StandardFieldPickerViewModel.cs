/*
 * Backs the standard field picker with one checkable row per StandardFieldType member not passed
 * in as used, plus a text filter over a collection view, select-all and select-none commands, and
 * summary texts. Each row calls back into the view model whenever its IsChecked changes.
 * UpdateComputedTexts then recounts the checked and visible rows and raises HasSelection,
 * SelectedCountText and FilterStatus only when their values differ. Row labels come from the
 * FieldFormatAttribute on each enum member, and RelayCommand wraps the lambdas for the two
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using PropertyChanged;
using SimHub.Plugins.ExternalSims.Fields;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;

namespace SimHub.Plugins.ExternalSims.Editor
{
    public sealed class StandardFieldPickerViewModel : INotifyPropertyChanged
    {
        private bool _hasSelection;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool HasSelection
        {
            get => _hasSelection;
            // Raises a notification only on an actual change; the dialog listens for it to enable
            // or disable OK.
            private set
            {
                if (_hasSelection == value) return;
                _hasSelection = value;
                OnPropertyChanged(nameof(HasSelection));
            }
        }

        public ObservableCollection<StandardFieldRow> Items { get; } = new();
        public ICollectionView ItemsView { get; }

        public string FilterText
        {
            get => _filterText;
            set
            {
                if (_filterText == value) return;
                _filterText = value;
                OnPropertyChanged(nameof(FilterText));

                // Refresh runs before the recount so FilterStatus reflects the newly filtered
                // rows.
                ItemsView.Refresh();
                UpdateComputedTexts();
            }
        }

        public ICommand SelectAllCommand { get; }
        public ICommand SelectNoneCommand { get; }

        private string _filterText;

        public StandardFieldPickerViewModel(IEnumerable<StandardFieldType> usedFields)
        {
            // Duplicate entries in usedFields collapse in the set. Rows follow Enum.GetValues
            // order, which is sorted by underlying value.
            var used = usedFields.ToHashSet();

            foreach (var v in (StandardFieldType[])Enum.GetValues(typeof(StandardFieldType)))
            {
                if (used.Contains(v)) continue;

                // callback van rij -> update HasSelection, etc.
                Items.Add(StandardFieldRow.From(v, OnRowSelectionChanged));
            }

            ItemsView = CollectionViewSource.GetDefaultView(Items);
            ItemsView.Filter = FilterItem;

            SelectAllCommand = new RelayCommand(_ =>
            {
                // Only rows visible under the current filter are checked. Each change fires the
                // row callback, so the texts are recomputed once per row and once more at the end.
                foreach (var it in ItemsView.Cast<StandardFieldRow>()) it.IsChecked = true;
                UpdateComputedTexts();
            });

            SelectNoneCommand = new RelayCommand(_ =>
            {
                // Unlike select-all, this clears every row, including rows hidden by the filter.
                foreach (var it in Items) it.IsChecked = false;
                UpdateComputedTexts();
            });

            UpdateComputedTexts();
        }

        private bool FilterItem(object obj)
        {
            if (obj is not StandardFieldRow i) return false;

            // Surrounding whitespace is ignored, so "  abc " matches like "abc" and an all-blank
            // filter shows every row.
            var q = (FilterText ?? string.Empty).Trim();
            if (q.Length == 0) return true;

            // Case-insensitive substring match on any of the four texts; a null text counts as
            // empty.
            return ContainsCI(i.Name, q)
                   || ContainsCI(i.Description, q)
                   || ContainsCI(i.EnumName, q)
                   || ContainsCI(i.TypeText, q);
        }

        private static bool ContainsCI(string haystack, string needle)
            => (haystack ?? string.Empty).IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;

        private void OnRowSelectionChanged()
        {
            UpdateComputedTexts();
        }

        /// <summary>
        /// Includes checked rows that the filter currently hides, in Items order.
        /// </summary>
        public IReadOnlyList<StandardFieldType> GetSelected()
            => Items.Where(i => i.IsChecked).Select(i => i.Value).ToList();


        public string SelectedCountText
        {
            get => _selectedCountText;
            private set
            {
                if (string.Equals(_selectedCountText, value, StringComparison.Ordinal)) return;
                _selectedCountText = value;
                OnPropertyChanged(nameof(SelectedCountText));
            }
        }

        public string FilterStatus
        {
            get => _filterStatus;
            private set
            {
                if (string.Equals(_filterStatus, value, StringComparison.Ordinal)) return;
                _filterStatus = value;
                OnPropertyChanged(nameof(FilterStatus));
            }
        }

        private string _selectedCountText;
        private string _filterStatus;


        private void UpdateComputedTexts()
        {
            var selectedCount = Items.Count(i => i.IsChecked);
            SelectedCountText = $"{selectedCount} selected";

            HasSelection = selectedCount > 0;

            var total = Items.Count;
            // Enumerating the view applies the filter. With 40 rows and 5 shown this gives "5/40
            // items"; with all 40 shown it gives "40 items".
            var shown = ItemsView.Cast<object>().Count(); // filtered count
            FilterStatus = shown == total ? $"{total} items" : $"{shown}/{total} items";
        }

        private void OnPropertyChanged(string name)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
    public sealed class StandardFieldRow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private readonly Action _selectionChangedCallback;

        public StandardFieldType Value { get; }
        public string EnumName { get; }
        public string Name { get; }
        public string Description { get; }
        public string TypeText { get; }

        [DependsOn(nameof(IsChecked))]
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                // The field is already set and the notification fires before the callback, so the
                // view model's recount sees the new value.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                _selectionChangedCallback?.Invoke();
            }
        }

        private bool _isChecked;

        private StandardFieldRow(
            StandardFieldType value,
            string enumName,
            string name,
            string description,
            string typeText,
            Action selectionChangedCallback)
        {
            Value = value;
            EnumName = enumName;
            Name = name;
            Description = description;
            TypeText = typeText;
            _selectionChangedCallback = selectionChangedCallback;
        }

        public static StandardFieldRow From(
            StandardFieldType value,
            Action selectionChangedCallback)
        {
            // Looks up the enum member by name to read its attributes. Without a
            // FieldFormatAttribute, the label falls back to the enum name, an empty description
            // and "—" as the type.
            var fi = typeof(StandardFieldType).GetField(value.ToString());
            var attr = fi?.GetCustomAttributes(typeof(FieldFormatAttribute), false)
                         .Cast<FieldFormatAttribute>()
                         .FirstOrDefault();

            var name = attr?.Name ?? value.ToString();
            var description = attr?.Description ?? string.Empty;

            var typeText = "—";
            // Numeric formats show their data type and string formats their byte length (Length 16
            // gives "byte[16]"). Any other format subclass shows its class name with every
            // "Attribute" removed.
            if (attr is NumericFieldFormatAttribute n)
                typeText = n.DataType.ToString();
            else if (attr is StringFieldFormatAttribute s)
                typeText = $"byte[{s.Length}]";
            else if (attr != null)
                typeText = attr.GetType().Name.Replace("Attribute", "");

            return new StandardFieldRow(
                value: value,
                enumName: value.ToString(),
                name: name,
                description: description,
                typeText: typeText,
                selectionChangedCallback: selectionChangedCallback);
        }
    }

    internal sealed class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Without a canExecute predicate, the command is always executable.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => _execute(parameter);

        public event EventHandler CanExecuteChanged
        {
            // Subscriptions are forwarded to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own input and focus changes.
            add => System.Windows.Input.CommandManager.RequerySuggested += value;
            remove => System.Windows.Input.CommandManager.RequerySuggested -= value;
        }
    }


}
