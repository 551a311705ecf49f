/*
 * Associates a game code and a car model with a dashboard name, and raises property change
 * notifications for WPF bindings. Description combines game and car, so it is notified whenever
 * either of them changes. Each setter uses an ordinal comparison and skips equal values, so
 * setting the same string raises nothing.
 */
using GameReaderCommon;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class GameCarDashboard : System.ComponentModel.INotifyPropertyChanged // The class needs to implement the INotifyPropertyChanged interface
    {
        private string gameCode;
        public string GameCode
        {
            get => gameCode;
            set
            {
                if (string.Equals(gameCode, value, StringComparison.Ordinal))
                    return;

                gameCode = value; // Store new value in the variable
                // Description is built from GameCode, so bindings to it must refresh as well.
                NotifyPropertyChanged(nameof(Description));
                NotifyPropertyChanged(nameof(GameCode));
            }
        }
        private string carModel;
        public string CarModel
        {
            get => carModel;
            set
            {
                if (string.Equals(carModel, value, StringComparison.Ordinal))
                    return;

                carModel = value; // Store new value in the variable
                NotifyPropertyChanged(nameof(Description));
                NotifyPropertyChanged(nameof(CarModel));
            }
        }
        private string dashboardName;
        public string DashboardName
        {
            get => dashboardName;
            set
            {
                if (string.Equals(dashboardName, value, StringComparison.Ordinal))
                    return;

                dashboardName = value; // Store new value in the variable
                // DashboardName doesn't feed Description, so only its own notification is raised.
                NotifyPropertyChanged(nameof(DashboardName));
            }
        }

        public string Description
        {
            get
            {
                // For game "X" and car "Y" this gives "X - Y". An empty car gives just "X", and a
                // null game with car "Y" gives " - Y".
                var description = GameCode;
                if (!string.IsNullOrEmpty(CarModel))
                    description += " - " + CarModel;

                return description;
            }
        }

        /// <summary>
        /// The field: target puts NonSerialized on the event's backing field, so subscribers are
        /// left out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
