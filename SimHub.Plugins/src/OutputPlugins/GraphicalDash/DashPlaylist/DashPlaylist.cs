/*
 * Holds the playlist data for one game. The game playlist extends the global playlist with per-car
 * playlists, default main and idle dash options, and the car the running session could add as a
 * new car playlist. Each car playlist lists car selections and raises an event when that list
 * changes. The game playlist rewires that event whenever its car playlist collection or its
 * candidate car changes. Car selections copy the id and model name from car settings, so the
 * manager can match them against the id the game reports.
 */
using GameReaderCommon.GameSettings.Car;
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist
{
    [AddINotifyPropertyChangedInterface]
    public class GameDashPlaylist : GlobalDashPlaylist
    {
        /// <summary>
        /// When true, the settings object treats this game playlist as the effective playlist
        /// instead of the default one.
        /// </summary>
        private bool _OverrideDefaultPlaylistSettings = false;
        public bool OverrideDefaultPlaylistSettings { get => _OverrideDefaultPlaylistSettings; set { if (_OverrideDefaultPlaylistSettings == value) return; _OverrideDefaultPlaylistSettings = value; } }
        /// <summary>
        /// The manager reads this when a car has no playlist; the default main dash is raised only
        /// if it is true.
        /// </summary>
        private bool _UseDefaultMainDashForUnkownCars = true;
        public bool UseDefaultMainDashForUnkownCars { get => _UseDefaultMainDashForUnkownCars; set { if (_UseDefaultMainDashForUnkownCars == value) return; _UseDefaultMainDashForUnkownCars = value; } }

        /// <summary>
        /// Kept out of JSON. The manager sets it from the session's car settings and clears it when
        /// the game changes.
        /// </summary>
        [JsonIgnore]
        private CarSettings _CarCreationCandidate;
        [JsonIgnore]
        public CarSettings CarCreationCandidate { get => _CarCreationCandidate; internal set { if (Equals(_CarCreationCandidate, value)) return; _CarCreationCandidate = value; UpdateShowCarCreateButton(); } }

        public ObservableCollection<CarDash> CarDashes { get; } = new ObservableCollection<CarDash>();

        public DefaultDashOption DefaultMainDash { get; } = new DefaultDashOption();
        public DefaultDashOption DefaultIdleDash { get; } = new DefaultDashOption();

        public GameDashPlaylist() : base()
        {
            // Any add, remove or reset of car playlists reruns the wiring of car-change handlers.
            CarDashes.CollectionChanged += (s, e) => UpdateShowCarCreateButton();
        }

        private void UpdateShowCarCreateButton()
        {
            // Attaches the cars-changed handler to every car playlist currently in the collection.
            foreach (var item in CarDashes)
            {
                item.CarsCollectionChanged += Item_CarsCollectionChanged;
            }
        }

        private void Item_CarsCollectionChanged(object sender, EventArgs e)
        {
        }
    }

    public class DefaultDashOption
    {
        public bool Enabled { get; set; }
        public DashboardSelection Selection { get; } = new DashboardSelection();

        /// <summary>
        /// Enabled with no dashboard picked counts as inactive, so callers never raise an event
        /// with an empty selection.
        /// </summary>
        public bool IsActive()
        {
            return Enabled && Selection.DashboardEx != null;
        }
    }

    [AddINotifyPropertyChangedInterface]
    public class CarDash : DashPlaylist
    {
        /// <summary>
        /// Cars are matched by CarId against the running car. A car listed in two playlists
        /// resolves to whichever playlist comes first in CarDashes.
        /// </summary>
        public ObservableCollection<CarSelection> Cars { get; } = new ObservableCollection<CarSelection>();

        public CarDash()
        {
            // Re-raises any change to Cars as a plain event with this playlist as the sender.
            Cars.CollectionChanged += (s, e) => CarsCollectionChanged?.Invoke(this, new EventArgs());
        }

        public event EventHandler CarsCollectionChanged;

        /// <summary>
        /// This setter is write-only and appends rather than replaces, so each assignment adds one
        /// more car.
        /// </summary>
        public CarSelection Car { set => Cars.Add(value); }

        private bool _IsActive = false;
        /// <summary>
        /// The manager sets this to true only for the playlist that matches the current car, and to
        /// false for all others.
        /// </summary>
        public bool IsActive { get => _IsActive; internal set { if (_IsActive == value) return; _IsActive = value; } }
    }

    public class CarSelection
    {
        public CarSelection()
        {
        }

        public CarSelection(CarSettings carSettings)
        {
            SetCar(carSettings);
        }

        /// <summary>
        /// JsonProperty lets deserialization write these private setters.
        /// </summary>
        [JsonProperty]
        public string CarId { get; private set; }
        [JsonProperty]
        public string CarName { get; private set; }

        /// <summary>
        /// The car is a GT3 (a playlist of only this car doesn't hide the default main dash).
        /// </summary>
        public bool IsGt3 { get; set; }

        internal void SetCar(CarSettings carSettings)
        {
            // CarName takes the car's model, not a display name.
            CarId = carSettings.CarId;
            CarName = carSettings.CarModel;
        }

    }
}
