/*
 * A dialog for editing the roles of an OutputMapping. The caller must set OutputMapping before any
 * button is used, because every handler dereferences it. Clearing all roles and restoring the
 * defaults both ask for a Yes/No confirmation first. Keyboard emulation entries and virtual
 * buttons are added as new empty entries, or removed by finding the item behind the clicked
 * element.
 */
using System.Windows;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI.MapperAssistant
{
    /// <summary>
    ///     Interaction logic for RoleAssistantDialog.xaml
    /// </summary>
    public partial class RoleAssistantDialog : SHDialogContentBase
    {
        public RoleAssistantDialog()
        {
            InitializeComponent();

            ShowOk = true;
        }

        public override string Title => "Edit roles";

        public static readonly System.Windows.DependencyProperty OutputMappingProperty = System.Windows.DependencyProperty.Register(
           nameof(OutputMapping), typeof(OutputMapping), typeof(RoleAssistantDialog), new System.Windows.PropertyMetadata(null));

        public OutputMapping OutputMapping
        {
            get => (OutputMapping)GetValue(OutputMappingProperty);
            set => SetValue(OutputMappingProperty, value);
        }

        /// <summary>
        /// Only an explicit Yes clears the roles; No or closing the message box leaves the mapping
        /// unchanged.
        /// </summary>
        private void ClearMapping_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Are you sure you want to clear all roles ?", "Confirm", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                OutputMapping.Clear();
        }

        /// <summary>
        /// Init is called with true only after confirmation; what that flag selects is decided
        /// inside OutputMapping.
        /// </summary>
        private void RestoreDefault_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Are you sure you want to restore default roles ?", "Confirm", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                OutputMapping.Init(true);
        }

        /// <summary>
        /// Adds a blank entry for the user to fill in through the bound template.
        /// </summary>
        private void AddKey_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OutputMapping.ControllerMapping.Keys.Add(new KeyboardEmulationMap());
        }

        /// <summary>
        /// The entry to delete is the data context of the clicked element, so the delete button
        /// must live inside that entry's template.
        /// </summary>
        private void deleteKey_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = (sender as FrameworkElement).GetDataContext<KeyboardEmulationMap>();
            OutputMapping.ControllerMapping.Keys.Remove(button);
        }

        /// <summary>
        /// Works like the key delete, but removes from the virtual button collection instead.
        /// </summary>
        private void deleteVirtual_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = (sender as FrameworkElement).GetDataContext<VirtualButtonMap>();
            OutputMapping.ControllerMapping.VirtualButtons.Remove(button);
        }

        private void AddVirtualRole_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OutputMapping.ControllerMapping.VirtualButtons.Add(new VirtualButtonMap());
        }
    }
}
