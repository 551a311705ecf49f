/*
 * Describes one game process to detect by name, together with an observable list of file checks.
 * Changes to the name and changes to the list reach listeners through their own change events.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SimHub.Plugins.ExternalSims
{
    public class ExternalSimProcessDetection : INotifyPropertyChanged
    {
        private string? processName;
        public string? ProcessName
        {
            get
            {
                return processName;
            }
            set
            {
                // Ordinal comparison treats "game.exe" and "Game.exe" as different values, so a
                // change of case alone is stored and announced.
                if (string.Equals(this.processName, value, StringComparison.Ordinal)) return;
                this.processName = value;
                this.OnPropertyChanged(nameof(this.ProcessName));
            }
        }

        public ObservableCollection<ExternalGameProcessDetectionFileCheck> FileChecks { get; } = new ObservableCollection<ExternalGameProcessDetectionFileCheck>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
