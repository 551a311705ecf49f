/*
 * Bindable model holding the list of descriptor projects offered for picking and the one currently
 * selected. Both setters ignore equal values and otherwise raise PropertyChanged, with the
 * property name filled in by CallerMemberName, so bindings refresh only on real changes. Replacing
 * Projects raises the event, while adding or removing items is reported by the
 * ObservableCollection itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder {
    public class DescriptorBuilderProjectPickerModel : INotifyPropertyChanged {
        private ObservableCollection<DescriptorContent> _projects = new ObservableCollection<DescriptorContent>();
        private DescriptorContent _selectedProject;

        public ObservableCollection<DescriptorContent> Projects {
            get => _projects;
            set {
                if (Equals(_projects, value)) return;
                _projects = value;
                OnPropertyChanged();
            }
        }

        public DescriptorContent SelectedProject {
            get => _selectedProject;
            set {
                if (Equals(_selectedProject, value)) return;
                _selectedProject = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
