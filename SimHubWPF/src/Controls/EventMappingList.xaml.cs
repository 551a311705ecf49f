/*
 * Lets the user reorder, remove, edit and add event-to-action mappings in a list whose DataContext
 * is the ObservableCollection<Mapping> itself. Row buttons find their mapping through the button's
 * DataContext. Editing and adding go through MappingPicker, which is offered only events and
 * actions not marked Hidden. Reorder, remove and double-click handlers save plugin settings
 * through MainWindow.PluginManager even when nothing changed. Adding saves only when the picker
 * returns a mapping.
 */
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHubWPF.Controls {
    public partial class EventMappingList : UserControl {
        public EventMappingList() {
            InitializeComponent();
        }

        private void ButtonUp_Click(object sender, System.Windows.RoutedEventArgs e) {
            var mapping = (sender as System.Windows.FrameworkElement).DataContext as Mapping;
            var list = this.DataContext as System.Collections.ObjectModel.ObservableCollection<Mapping>;
            var pos = list.IndexOf(mapping);
            // pos > 0 leaves the top row in place and also skips a mapping that is not in the
            // list, where IndexOf gives -1.
            if (pos>0) {
                list.Move(pos,pos-1);
                // The selection follows the moved mapping to its new index.
                listView.SelectedItem = list[pos - 1];
                listView.ScrollIntoView(listView.SelectedItem);
            }            
            MainWindow.PluginManager.SaveSettings();
        }

        protected async void HandleDoubleClick(object sender, MouseButtonEventArgs e) {
            // The double-clicked ListBoxItem's Content is the mapping. Any other content skips the
            // picker but still saves.
            var mapping = (sender as ListBoxItem).Content as Mapping;
            if (mapping != null) {
                await new MappingPicker()
                        .ShowDialog(
                            this,
                            MainWindow.PluginManager,
                            MainWindow.PluginManager.GeneratedEvents.Where(i=>!i.Value.Hidden).Select(i=>i.Key).ToList(),
                            MainWindow.PluginManager.GeneratedActions.Where(i => !i.Value.Hidden).Select(i => i.Key).ToList(),
                            mapping,
                            newmapping => {
                                // Fields are copied onto the existing instance instead of
                                // replacing it, so the collection keeps the same object at the
                                // same position.
                                mapping.Trigger = newmapping.Trigger;
                                mapping.Target = newmapping.Target;
                                mapping.GameRestriction = newmapping.GameRestriction;
                                MainWindow.PluginManager.SaveSettings();
                            });
            }
            MainWindow.PluginManager.SaveSettings();
          }

        private void ButtonRemove_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Deletion happens only on Yes; settings are saved either way.
            if (System.Windows.MessageBox.Show("Are you sure you want to delete this mapping ?","Confirm delete",System.Windows.MessageBoxButton.YesNo)==System.Windows.MessageBoxResult.Yes) {
                var mapping = (sender as System.Windows.FrameworkElement).DataContext as Mapping;
                var list = this.DataContext as System.Collections.ObjectModel.ObservableCollection<Mapping>;
                list.Remove(mapping);
            }            
            MainWindow.PluginManager.SaveSettings();
        }

        private void ButtonDown_Click(object sender, System.Windows.RoutedEventArgs e) {
            var mapping = (sender as System.Windows.FrameworkElement).DataContext as Mapping;
            var list = this.DataContext as System.Collections.ObjectModel.ObservableCollection<Mapping>;
            var pos = list.IndexOf(mapping);
            // Index Count-1 is the bottom row, which cannot move down. With 3 items, pos 2 fails
            // the test 2 < 2.
            if (pos < list.Count-1) {
                list.Move(pos, pos + 1);
                listView.SelectedItem = list[pos + 1];
                listView.ScrollIntoView(listView.SelectedItem);
            }
            MainWindow.PluginManager.SaveSettings();
        }

        private async void ButtonNew_Click(object sender, System.Windows.RoutedEventArgs e) {
           // The picker starts from a blank Mapping whose GameRestriction is an empty
           // SupportedGameList.
           await new MappingPicker()
                            .ShowDialog(
                                this,
                                MainWindow.PluginManager,
                                MainWindow.PluginManager.GeneratedEvents.Where(i => !i.Value.Hidden).Select(i => i.Key).ToList(),
                                MainWindow.PluginManager.GeneratedActions.Where(i => !i.Value.Hidden).Select(i => i.Key).ToList(),
                                new Mapping() { GameRestriction=new SupportedGameList() },
                                newmapping => {
                                    // Only a non-null result is appended, selected and saved.
                                    if ((newmapping != null)) {
                                        (this.DataContext as System.Collections.Generic.IList<Mapping>).Add(newmapping);
                                        listView.SelectedItem = newmapping;
                                        listView.ScrollIntoView(listView.SelectedItem);
                                        MainWindow.PluginManager.SaveSettings();
                                    }
                                });
            
        }
    }
}
