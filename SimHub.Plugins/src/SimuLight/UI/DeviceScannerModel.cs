/*
 * View model for the scanner dialog; the Fody PropertyChanged attribute adds change notification
 * to its auto-properties so WPF bindings update.
 */
using PropertyChanged;
using SimHub.Plugins.UI.DeviceScannerModels;
using System.Collections.ObjectModel;

namespace SimHub.Plugins.SimuLight.UI
{
    [AddINotifyPropertyChangedInterface]
    public class DeviceScannerModel
    {
        public ObservableCollection<ListedDevice> FoundDevices { get; set; } = new ObservableCollection<ListedDevice>();
        public ListedDevice LastScannedDevice { get; set; }

        public ListedDevice SelectedDevice { get; set; }

        public string HeaderMessage { get; set; }
    }
}
