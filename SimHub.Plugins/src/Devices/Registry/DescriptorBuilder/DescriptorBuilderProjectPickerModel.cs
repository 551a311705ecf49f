/*
 * Holds the list of descriptor projects and the one currently chosen, for binding in a picker
 * view. Both properties skip the assignment and the notification when the new value equals the
 * current one, so listeners hear only real changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class DescriptorBuilderProjectPickerModel : INotifyPropertyChanged
    {
        private ObservableCollection<DescriptorContent> projects = new ObservableCollection<DescriptorContent>();
        public ObservableCollection<DescriptorContent> Projects
        {
            get => projects;
            set
            {
                // Static object.Equals handles null on either side, so assigning the same
                // collection instance again raises nothing. Adding or removing items is reported
                // by the ObservableCollection itself, not by this property.
                if (Equals(projects, value))
                {
                    return;
                }

                projects = value;
                OnPropertyChanged(nameof(Projects));
            }
        }

        private DescriptorContent selectedProject;
        public DescriptorContent SelectedProject {
            get => selectedProject;
            set
            {
                if (Equals(selectedProject, value))
                {
                    return;
                }

                selectedProject = value;
                OnPropertyChanged(nameof(SelectedProject));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DescriptorBuilderProjectPickerModel()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
