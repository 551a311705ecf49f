using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using PropertyChanged;
using SimHub.Plugins;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// The mapping picker's model: the triggers (inputs or events) and targets (actions) offered, and the
    /// mapping being edited.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class MappingPickerModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public MappingPickerModel()
        {
            TriggersView = CollectionViewSource.GetDefaultView(Triggers);
        }

        public ObservableCollection<MappingTrigger> Triggers { get; } = new ObservableCollection<MappingTrigger>();

        public ICollectionView TriggersView { get; }

        public ObservableCollection<MappingTrigger> Targets { get; } = new ObservableCollection<MappingTrigger>();

        public Mapping Edited { get; set; }

        /// <summary>An input mapping is edited: pressed inputs are taken as its trigger.</summary>
        public bool IsInputMapping => Edited is InputMapping;
    }

    /// <summary>A trigger or target offered by the picker, by its full name.</summary>
    public class MappingTrigger
    {
        public string Key { get; set; }
    }
}
