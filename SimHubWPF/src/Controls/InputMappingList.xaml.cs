/*
 * Lets the user reorder, remove, edit and add input mappings in a list whose DataContext is an
 * ObservableCollection<InputMapping>. Row buttons find their mapping through the button's
 * DataContext. Double-click and the new button open MappingPicker.ShowInputDialog with every
 * generated input and every action not marked Hidden. Only the picker callbacks call SaveSettings;
 * reordering and deletion do not. Results whose IsInputMapping is set always get PressType.On.
 */
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHubWPF.Controls {
    public partial class InputMappingList : UserControl {
        public InputMappingList() {
            InitializeComponent();
        }

        private void ButtonUp_Click(object sender, System.Windows.RoutedEventArgs e) {
            var mapping = (sender as System.Windows.FrameworkElement).DataContext as InputMapping;
            var list = this.DataContext as System.Collections.ObjectModel.ObservableCollection<InputMapping>;
            var pos = list.IndexOf(mapping);
            // Guards the top row and a mapping missing from the list, where IndexOf gives -1.
            if (pos>0) {
                list.Move(pos,pos-1);
                listView.SelectedItem = list[pos - 1];
                listView.ScrollIntoView(listView.SelectedItem);
            }            
        }

        protected async void HandleDoubleClick(object sender, MouseButtonEventArgs e) {
            // The clicked ListBoxItem's Content is the mapping. Any other content opens no picker.
            var mapping = (sender as ListBoxItem).Content as InputMapping;

            if (mapping != null) {
                // Inputs are passed unfiltered, while actions marked Hidden are left out.
                await new MappingPicker()
                        .ShowInputDialog(
                            this,
                            MainWindow.PluginManager,
                            MainWindow.PluginManager.GeneratedInputs.Select(i=>i.Key).ToList(),
                            MainWindow.PluginManager.GeneratedActions.Where(i => !i.Value.Hidden).Select(i => i.Key).ToList(),
                            mapping,
                            newmapping => {
                                // A null result leaves the mapping unchanged, yet settings are
                                // still saved below.
                                if (newmapping != null) {
                                    mapping.Trigger = newmapping.Trigger;
                                    mapping.Target = newmapping.Target;
                                    // Input-type mappings always use PressType.On; other mappings
                                    // keep the picker's choice.
                                    mapping.PressType= newmapping.IsInputMapping? PressType.On : newmapping.PressType;
                                    mapping.GameRestriction = newmapping.GameRestriction;
                                }
                                MainWindow.PluginManager.SaveSettings();
                            });
            }

          }

        private async void ButtonRemove_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Awaits SHMessageBox and removes the mapping only when it returns DialogResult.OK;
            // Cancel keeps it.
            if ( await SHMessageBox.Show("Are you sure you want to delete this mapping ?","Confirm delete",System.Windows.MessageBoxButton.OKCancel,System.Windows.MessageBoxImage.Question)==System.Windows.Forms.DialogResult.OK) {
                var mapping = (sender as System.Windows.FrameworkElement).DataContext as InputMapping;
                var list = this.DataContext as System.Collections.ObjectModel.ObservableCollection<InputMapping>;
                list.Remove(mapping);
            }            
        }

        private void ButtonDown_Click(object sender, System.Windows.RoutedEventArgs e) {
            var mapping = (sender as System.Windows.FrameworkElement).DataContext as InputMapping;
            var list = this.DataContext as System.Collections.ObjectModel.ObservableCollection<InputMapping>;
            var pos = list.IndexOf(mapping);
            // The bottom row cannot move down. With 4 items, pos 3 fails the test 3 < 3.
            if (pos < list.Count-1) {
                list.Move(pos, pos + 1);
                listView.SelectedItem = list[pos + 1];
                listView.ScrollIntoView(listView.SelectedItem);
            }
            
        }

        private async void ButtonNew_Click(object sender, System.Windows.RoutedEventArgs e) {
            
           // The picker starts from a new InputMapping with default values.
           await new MappingPicker()
                            .ShowInputDialog(
                                this,
                                MainWindow.PluginManager,
                                MainWindow.PluginManager.GeneratedInputs.Select(i=>i.Key).ToList(),
                                MainWindow.PluginManager.GeneratedActions.Where(i => !i.Value.Hidden).Select(i => i.Key).ToList(),
                                new InputMapping(),
                                newmapping => {
                                        // Same PressType rule as in editing: input-type results
                                        // get PressType.On before they are appended.
                                        newmapping.PressType = newmapping.IsInputMapping ? PressType.On : newmapping.PressType;
                                        ((System.Collections.Generic.IList<InputMapping>)this.DataContext).Add(newmapping);
                                        // Selecting and scrolling brings the newly appended bottom
                                        // row into view before settings are saved.
                                        listView.SelectedItem = newmapping;
                                        listView.ScrollIntoView(listView.SelectedItem);
                                        MainWindow.PluginManager.SaveSettings();
                });            
        }
    }
}
