/*
 * Notifying model of a dashboard assignment for a game and car, with a computed Description. Each
 * setter ignores values equal to the current one, so no event fires, and raises the events of
 * every property that depends on the changed field.
 */
using PropertyChanged;
using System;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class GameCarDashboard: INotifyPropertyChanged
    {
        private string gameCode;
        private string carModel;
        private string dashboardName;

        public event PropertyChangedEventHandler PropertyChanged;

        public string GameCode {
            get
            {
                return this.gameCode;
            }
            set
            {
                // Ordinal comparison: values differing only in case still count as a change and
                // raise events.
                if (string.Equals(this.gameCode, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.gameCode = value;
                // Description is built from GameCode and CarModel, so a change to either also
                // raises Description.
                this.OnPropertyChanged(ChangeAwareBase.CachedPropertiesNames.Instance.Description);
                this.OnPropertyChanged(ChangeAwareBase.CachedPropertiesNames.Instance.GameCode);
            }
        }

        public string CarModel {
            get
            {
                return this.carModel;
            }
            set
            {
                if (string.Equals(this.carModel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.carModel = value;
                this.OnPropertyChanged(ChangeAwareBase.CachedPropertiesNames.Instance.Description);
                this.OnPropertyChanged(ChangeAwareBase.CachedPropertiesNames.Instance.CarModel);
            }
        }

        public string DashboardName {
            get
            {
                return this.dashboardName;
            }
            set
            {
                if (string.Equals(this.dashboardName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.dashboardName = value;
                // DashboardName is not part of Description, so only its own event fires.
                this.OnPropertyChanged(ChangeAwareBase.CachedPropertiesNames.Instance.DashboardName);
            }
        }

        public string Description
        {
            get
            {
                // With GameCode "abc" and CarModel "x" this gives "abc - x"; an empty or null
                // CarModel gives just "abc".
                var res= GameCode;
                if(!string.IsNullOrEmpty(CarModel))
                {
                    res += " - "+CarModel;
                }
                return res;
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
