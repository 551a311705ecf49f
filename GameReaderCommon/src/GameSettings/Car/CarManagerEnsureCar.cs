using System;
using System.Linq;

namespace GameReaderCommon.GameSettings.Car
{
    public partial class CarManager
    {
        /// <summary>
        /// Returns the stored settings of the car (looked up by id, or by model when the game gives
        /// no id), creating them from the values the game reports when the car is new. The car
        /// becomes the current one (LastCarSettings, IsActive) and remembers the gear in use;
        /// values the user did not override follow the game.
        /// </summary>
        public CarSettings EnsureCar(string carId, string carModel, double maxRpm, double maxFuel, string gear, double redline)
        {
            carId = carId ?? carModel;
            if (carId == null)
            {
                return defaultSettings;
            }

            CarSettings car;
            if (!carIndex.TryGetValue(carId.ToLower(), out car))
            {
                car = new CarSettings()
                {
                    CarId = carId,
                    CarModel = carModel,
                    MaxRpm = maxRpm,
                    MaxFuel = maxFuel,
                };
                car.Redline = GetEstimatedRedline(car);
                AddCar(car);
            }

            if (!car.OverrideMaxRpm && maxRpm > 0) car.MaxRpm = maxRpm;
            if (!car.OverrideMaxFuel && maxFuel > 0) car.MaxFuel = maxFuel;
            if (redline > 0) car.GameRedline = redline;
            if (carModel != null) car.CarModel = carModel;
            car.lastUsedGear = gear;

            if (LastCarSettings != car)
            {
                if (LastCarSettings != null) LastCarSettings.IsActive = false;
                LastCarSettings = car;
            }
            car.IsActive = true;
            return car;
        }

        private void AddCar(CarSettings car)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                // The collection is bound to the UI, so it changes on the UI thread.
                dispatcher.InvokeAsync(() => GameSettings.CarSettings.Add(car)).Wait();
            }
            else
            {
                GameSettings.CarSettings.Add(car);
            }
        }
    }
}
