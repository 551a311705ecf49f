// MultiMonitorChoice as it stood at the end of OverlayLayoutControlWindow.xaml.cs (left out), moved here unchanged so that it builds alone.
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class MultiMonitorChoice : System.ComponentModel.INotifyPropertyChanged
    {
        public System.Collections.ObjectModel.ObservableCollection<MonitorChoice> MonitorChoices { get; } = new System.Collections.ObjectModel.ObservableCollection<MonitorChoice>();

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
