/*
 * Holds the LED models of a preview for binding. Leds starts as an empty collection rather than
 * null, and assigning a different collection instance raises PropertyChanged for Leds. Changes
 * inside the collection are reported by the collection itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    public class LedPreviewModel : INotifyPropertyChanged
    {
        public ObservableCollection<LedModel> Leds
        {
            get => leds;
            set
            {
                if (Equals(leds, value))
                    return;
                leds = value;
                OnPropertyChanged(nameof(Leds));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Private fields for properties
        private ObservableCollection<LedModel> leds = new ObservableCollection<LedModel>();
    }
}
