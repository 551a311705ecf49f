// Written for SimHub.Plugins: the saved settings of RenvenexRacingWheelDevice (brightness, the profile shown
// on the wheel, the wheel's stored presets and the user's saved profiles), from that device's use; no file declared it.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.RenvenexRacing
{
    public class RenvenexRacingWheelDeviceSettings : INotifyPropertyChanged
    {
        private int brightness = 100;
        private RenvenexRacingWheelDeviceMemoryProfile currentProfile = new RenvenexRacingWheelDeviceMemoryProfile();

        public event PropertyChangedEventHandler PropertyChanged;

        public int Brightness
        {
            get => brightness;
            set
            {
                if (brightness == value) return;
                brightness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The colours sent to the wheel; on connect it becomes the wheel's current preset.
        /// </summary>
        public RenvenexRacingWheelDeviceMemoryProfile CurrentProfile
        {
            get => currentProfile;
            set
            {
                if (Equals(currentProfile, value)) return;
                currentProfile = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The presets read from the wheel's memory; read again on each connect, so not saved.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<RenvenexRacingWheelDeviceMemoryProfile> DeviceProfiles { get; } = new ObservableCollection<RenvenexRacingWheelDeviceMemoryProfile>();

        public ObservableCollection<RenvenexRacingWheelDeviceProfile> SavedProfiles { get; } = new ObservableCollection<RenvenexRacingWheelDeviceProfile>();

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
