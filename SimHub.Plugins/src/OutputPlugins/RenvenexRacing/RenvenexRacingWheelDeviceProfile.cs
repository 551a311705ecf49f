/*
 * Holds one LED color profile and reports any change to it through a single ProfileChanged event.
 * Changes to the Colors collection and every PropertyChanged both raise ProfileChanged with null
 * event args. Two profiles are compared by their color sequences alone, and Loaded is left out of
 * JSON. The memory variant adds a ProfileName, which the device uses for presets read from the
 * hardware.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.RenvenexRacing
{
    public class RenvenexRacingWheelDeviceMemoryProfile : RenvenexRacingWheelDeviceProfile
    {
        private string profileName;

        public string ProfileName
        {
            get { return this.profileName; }

            set
            {
                if (string.Equals(this.profileName, value, System.StringComparison.Ordinal)) return;
                this.profileName = value;
                this.OnPropertyChanged();
            }
        }
    }

    public class RenvenexRacingWheelDeviceProfile : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ProfileChanged;

        private bool loaded;

        public ObservableCollection<Color> Colors { get; } = new ObservableCollection<Color>();

        public RenvenexRacingWheelDeviceProfile()
        {
            // Subscribing in the constructor means every instance forwards its changes, including
            // those created by deserialization.
            this.Colors.CollectionChanged += Colors_CollectionChanged;
            this.PropertyChanged += RenvenexRacingWheelDeviceProfile_PropertyChanged;
        }

        private void RenvenexRacingWheelDeviceProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.ProfileChanged?.Invoke(this, null);
        }

        private void Colors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.ProfileChanged?.Invoke(this, null);
        }

        internal bool Equals(RenvenexRacingWheelDeviceProfile other)
        {
            // Names and the Loaded flag are ignored: two profiles are equal when they hold the
            // same colors in the same order. other must not be null.
            return Colors.SequenceEqual(other.Colors, TaltaZa.Extensions.ColorEqualityComparer.Instance);
        }

        [JsonIgnore]
        public bool Loaded
        {
            get => this.loaded;
            set
            {
                // Setting Loaded raises ProfileChanged, which can lead the device back into
                // UpdateLoadedStatus and set the same value again. This guard ends that loop.
                if (this.loaded == value) return;
                this.loaded = value;
                this.OnPropertyChanged();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
