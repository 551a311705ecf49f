/*
 * Dialog for picking standard field types that are not yet in use, bound to
 * StandardFieldPickerViewModel. OK is enabled only while the view model reports at least one
 * checked row, and the caller reads the choice through GetSelected. Space and double-click toggle
 * check marks in the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SimHub.Plugins.ExternalSims.Fields;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.ExternalSims.Editor
{
    public partial class StandardFieldPicker : SHDialogContentBase
    {
        public StandardFieldPicker(IEnumerable<StandardFieldType> usedFields)
        {
            InitializeComponent();

            ViewModel = new StandardFieldPickerViewModel(usedFields);
            DataContext = ViewModel;

            ShowOk = true;
            ShowCancel = true;
            Title = "Standard fields";

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Needed once here because HasSelection starts false and raises no change event until
            // a row is checked.
            UpdateOkButton();
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(StandardFieldPickerViewModel.HasSelection))
                UpdateOkButton();
        }

        private void UpdateOkButton()
        {
            IsOkEnabled = ViewModel.HasSelection;
        }

        public StandardFieldPickerViewModel ViewModel { get; }

        public IReadOnlyList<StandardFieldType> GetSelected() => ViewModel.GetSelected();

        private void FieldsList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space) return;

            var lb = (ListBox)sender;
            var current = lb.SelectedItem as StandardFieldRow;
            if (current == null) return;

            // The new state is the flip of the focused selected row, and that one value goes to
            // every selected row. A mixed selection of checked and unchecked rows therefore ends
            // up all the same.
            var newState = !current.IsChecked;

            // Op alle geselecteerde rijen toepassen (multi select)
            foreach (var row in lb.SelectedItems.OfType<StandardFieldRow>())
                row.IsChecked = newState;

            // Marks the key as handled so the ListBox's own Space handling does not also run.
            e.Handled = true;
        }

        /// <summary>
        /// Flips IsChecked on the row bound to the clicked item; the row's callback then updates
        /// the counts and the OK state.
        /// </summary>
        private void SHListBox_ItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (sender as System.Windows.FrameworkElement).GetDataContext<StandardFieldRow>().IsChecked =
                !(sender as System.Windows.FrameworkElement).GetDataContext<StandardFieldRow>().IsChecked;
        }
    }
}
