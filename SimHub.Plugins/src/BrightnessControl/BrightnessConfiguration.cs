/*
 * Keeps the app-wide day/night brightness mode in the static CurrentMode, with one shared
 * Configuration instance whose IsNightMode property maps onto that mode and raises the
 * PropertyChanged event that brightness presets listen to.
 */
using System.ComponentModel;


namespace SimHub.Plugins.BrightnessControl
{
    public class BrightnessConfiguration : INotifyPropertyChanged
    {
        public bool IsNightMode
        {
            get => CurrentMode == BrightnessMode.Night;
            set
            {
                if (IsNightMode == value)
                {
                    return;
                }

                CurrentMode = value ? BrightnessMode.Night : BrightnessMode.Day;
                // Writing CurrentMode directly raises no event, so presets only switch values when
                // the mode changes through this setter.
                OnPropertyChanged(nameof(IsNightMode));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static BrightnessConfiguration Configuration { get; } = new BrightnessConfiguration();
        public static BrightnessMode CurrentMode { get; set; } = BrightnessMode.Day;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
