/*
 * Holds one axis limit's on/off switch and value, and raises PropertyChanged only when a value
 * really changes. The constructor subscribes the object to its own PropertyChanged, so every such
 * change to Enabled or Limit also calls InvokeAxisLimitingChanged on the settings object given at
 * construction. Settings is marked JsonIgnore, so it is not written to JSON.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Geometry.AxisLimiting
{
    public class AxisLimit : INotifyPropertyChanged
    {
        private bool enabled;
        /// <summary>
        /// Starting limit until it is set; the setter applies no range check.
        /// </summary>
        private double limit = 10.0;

        internal AxisLimit(IAxisLimitingSettings settings)
        {
            Settings = settings;
            this.PropertyChanged += new PropertyChangedEventHandler(this.AxisLimit_PropertyChanged);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                // The early return stops repeat notifications, so assigning the current value does
                // not signal the settings object.
                if (enabled == value)
                {
                    return;
                }

                enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }

        public double Limit
        {
            get
            {
                return limit;
            }

            set
            {
                if (limit == value)
                {
                    return;
                }

                limit = value;
                OnPropertyChanged(nameof(Limit));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public IAxisLimitingSettings Settings { get; }

        private void AxisLimit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Settings.InvokeAxisLimitingChanged();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
