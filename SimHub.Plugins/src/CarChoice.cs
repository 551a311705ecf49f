/*
 * Identifies a car by id, model and game code, with value equality and change notifications, and
 * lists the choices a game offers. A setter ignores a value that is ordinally equal to the current
 * one. Otherwise it stores the value and raises OnChange and PropertyChanged; id and model changes
 * also notify IsSet. CarChoiceHelper builds choices from the CarSettings of a CarManager. For the
 * running game it rebuilds them on every call; for other games it caches them in a static
 * dictionary, which is emptied on each game load.
 */
using GameReaderCommon.GameSettings.Car;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins
{
    public class CarChoice : IEquatable<CarChoice>, INotifyPropertyChanged
    {
        string _CarId;
        string _CarModel;
        string _GameCode;

        /// <summary>
        /// Fires once for each property that actually changes, so Clear or CopyFrom can raise it up
        /// to three times in a row, and handlers see the half-updated states in between.
        /// </summary>
        public event EventHandler OnChange;
        private void Changed()
        {
            OnChange?.Invoke(this, EventArgs.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool Equals(CarChoice other)
        {
            // Null is unequal. Strings compare with ==, which is ordinal and case-sensitive, so
            // two choices with all fields null are equal.
            if (other == null) { return false; }
            return this.CarId == other.CarId &&
                this.CarModel == other.CarModel &&
                this.GameCode == other.GameCode;
        }
        public override bool Equals(object obj)
        {
            var carb = obj as CarChoice;
            return carb != null && this.Equals(carb);
        }
        public override int GetHashCode()
        {
            // Combines the same three fields that Equals uses, so equal choices hash alike. With
            // all three fields null the result is 17*31*31*31 = 506447.
            var hashCode = 17;
            hashCode = hashCode * 31 + (CarId == null ? 0 : CarId.GetHashCode());
            hashCode = hashCode * 31 + (CarModel == null ? 0 : CarModel.GetHashCode());
            hashCode = hashCode * 31 + (GameCode == null ? 0 : GameCode.GetHashCode());
            return hashCode;
        }

        public String CarId
        {
            get 
            { 
                return _CarId; 
            }
            set
            {
                // An unchanged value returns early, so no event fires.
                if (string.Equals(_CarId, value, StringComparison.Ordinal))
                    return;

                _CarId = value;
                // IsSet reads CarId, so its listeners are notified first, ahead of OnChange and
                // the CarId notification.
                OnPropertyChanged(nameof(IsSet));
                Changed();
                OnPropertyChanged(nameof(CarId));
            }
        }
        public String CarModel
        {
            get
            {
                return _CarModel;
            }
            set
            {
                if (string.Equals(_CarModel, value, StringComparison.Ordinal))
                    return;

                _CarModel = value;
                OnPropertyChanged(nameof(IsSet));
                Changed();
                OnPropertyChanged(nameof(CarModel));
            }
        }
        public String GameCode
        {
            get
            {
                return _GameCode;
            }
            set
            {
                if (string.Equals(_GameCode, value, StringComparison.Ordinal))
                    return;

                // GameCode is not part of IsSet, so no IsSet notification is raised here.
                _GameCode = value;
                Changed();
                OnPropertyChanged(nameof(GameCode));
            }
        }

        /// <summary>
        /// True when the model or the id is present; a GameCode alone does not count.
        /// </summary>
        public bool IsSet => CarModel != null || CarId != null;

        internal void Clear()
        {
            CarId = null;
            CarModel = null;
            GameCode = null;
        }

        internal void CopyFrom(CarChoice carChoice)
        {
            // Assigns through the setters, so events fire for each field that differs. A null
            // carChoice throws NullReferenceException.
            CarId = carChoice.CarId;
            CarModel = carChoice.CarModel;
            GameCode = carChoice.GameCode;
        }
    }

    public static class CarChoiceHelper
    {
        /// <summary>
        /// Keyed by game code. Only games other than the running one are stored here.
        /// </summary>
        static Dictionary<string, List<CarChoice>> CarChoices = new Dictionary<string, List<CarChoice>>();
        static CarChoiceHelper()
        {
            // The static constructor runs once, on first use of the helper, so clearing only
            // follows game loads after that point.
            PluginManagerEvents.Instance.GameLoaded += Instance_GameLoaded;
        }

        private static void Instance_GameLoaded(object sender, EventArgs e)
        {
            CarChoices.Clear();
        }

        public static IEnumerable<CarChoice> GetCarChoices()
        {
            return GetCarChoices(PluginManager.Instance.GameName);
        }

        public static IEnumerable<CarChoice> GetCarChoices(string gameCode)
        {
            // A null or empty code yields a new empty list rather than null.
            if (string.IsNullOrEmpty(gameCode))
            {
                return new List<CarChoice>();
            }

            // Special handling for current game - caching is bad,
            // as carID might not get refreshed and mapping doesn't work!
            if (gameCode == PluginManager.Instance.GameName)
            {
                return PluginManager.Instance.GameManager
                        .CarManager
                        .GameSettings
                        .CarSettings.Select(i => new CarChoice
                        {
                            CarId = i.CarId,
                            CarModel = i.CarModel,
                            GameCode = gameCode
                        }).ToList();
            }

            // For another game, GetOrAdd keeps in CarChoices the list built from a CarManager
            // created for that code. The outer ToList gives each caller a new list, but the
            // CarChoice objects in it are shared with the cache.
            return CarChoices.GetOrAdd(gameCode, () => new CarManager(gameCode)
                .GameSettings
                .CarSettings.Select(i => new CarChoice
                {
                    CarId = i.CarId,
                    CarModel = i.CarModel,
                    GameCode = gameCode
                }).ToList()).ToList();
        }

        internal static CarChoice FromCarId(string gameCode, string carId)
        {
            // Returns null when no choice has that id, and also when gameCode is null or empty.
            return GetCarChoices(gameCode).FirstOrDefault(i => i.CarId == carId);
        }
    }
}
