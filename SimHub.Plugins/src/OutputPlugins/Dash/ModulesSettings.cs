using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    /// <summary>
    /// The display modules' settings (one per module) and the main intensity that offsets them all.
    /// </summary>
    public class ModulesSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler MainIntensityChanged;

        public ObservableCollection<ModuleSettings> Settings { get; set; }

        /// <summary>
        /// 0..7; 7 leaves each module's own luminosity as it is.
        /// </summary>
        public int MainIntensity { get; set; } = 7;

        private void OnMainIntensityChanged()
        {
            MainIntensityChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
