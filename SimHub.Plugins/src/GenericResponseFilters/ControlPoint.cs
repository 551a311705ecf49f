using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.GenericResponseFilters
{
    /// <summary>
    /// A control point of filter which defines a 'bending' point
    /// </summary>
    [JsonConverter(typeof(ControlPointJsonConverter))]
    public class ControlPoint : INotifyPropertyChanged
    {
        /// <summary>
        /// X and Y are on a 0 to 100 scale; XPercent and YPercent turn them into 0 to 1.
        /// </summary>
        private double x;
        private double y;
        private bool isFirst;
        private bool isLast;
        private bool isMiddle;
        private bool locked;
        private SplineFilter filter;
        private bool canDelete;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// X
        /// </summary>
        public double X
        {
            get { return this.x; }
            set
            {
                // Exact comparison: assigning the same value raises no events and no
                // SettingsChanged.
                if (this.x == value)
                    return;

                this.x = value;
                // Dependents are notified first, then the owning filter, then X itself.
                this.OnPropertyChanged(nameof(XPercent));
                this.OnXChanged();
                this.OnPropertyChanged(nameof(X));
            }
        }

        /// <summary>
        /// Y
        /// </summary>
        public double Y
        {
            get { return this.y; }
            set
            {
                if (this.y == value)
                    return;

                this.y = value;
                this.OnPropertyChanged(nameof(YPercent));
                this.OnYChanged();
                this.OnPropertyChanged(nameof(Y));
            }
        }

        /// <summary>
        /// Is this the first control point, to help capping this as a virtual
        /// point to do not show 'normal' control point on UI
        /// </summary>
        [JsonIgnore]
        public bool IsFirst
        {
            get { return this.isFirst; }
            set
            {
                if (this.isFirst == value)
                    return;

                this.isFirst = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Is this the last control point, to help capping this as a virtual
        /// point to do not show 'normal' control point on UI
        /// </summary>
        [JsonIgnore]
        public bool IsLast
        {
            get { return this.isLast; }
            set
            {
                if (this.isLast == value)
                    return;

                this.isLast = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Is this a middle control point
        /// </summary>
        [JsonIgnore]
        public bool IsMiddle
        {
            get { return this.isMiddle; }
            set
            {
                if (this.isMiddle == value)
                    return;

                this.isMiddle = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Places the control point in a locked drag state
        /// </summary>
        [JsonIgnore]
        public bool Locked
        {
            get { return this.locked; }
            set
            {
                if (this.locked == value)
                    return;

                this.locked = value;
                this.OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double XPercent
        {
            get
            {
                // Example: X = 50 gives 0.5.
                return this.X / 100d;
            }
        }

        [JsonIgnore]
        public double YPercent
        {
            get
            {
                return this.Y / 100d;
            }
        }

        public void OnXChanged()
        {
            // No-op while the point has no owning filter, as during deserialization.
            filter?.RaiseSettingsChanged();
        }

        public void OnYChanged()
        {
            filter?.RaiseSettingsChanged();
        }

        /// <summary>
        /// Default serialize/deserializable constructor
        /// </summary>
        public ControlPoint() { }

        /// <summary>
        /// Owning filter
        /// </summary>
        [JsonIgnore]
        public SplineFilter Filter
        {
            get
            {
                return this.filter;
            }
            set
            {
                // Reference or Equals check; reassigning the same filter raises nothing.
                if (object.Equals(this.filter, value))
                    return;

                this.filter = value;
                this.OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool CanDelete
        {
            get { return this.canDelete; }
            internal set
            {
                if (this.canDelete == value)
                    return;

                this.canDelete = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigns through the properties, but no filter is set yet, so SettingsChanged is not
        /// raised.
        /// </summary>
        public ControlPoint(double X, double Y)
        {
            this.X = X;
            this.Y = Y;
        }
    }

    // Custom JSON converter writing a control point as a compact "X;Y" string
    public class ControlPointJsonConverter : JsonConverter<ControlPoint>
    {
        public override void WriteJson(JsonWriter writer, ControlPoint value, JsonSerializer serializer)
        {
            // Only X and Y are stored; Filter and the flags have to be set again after loading.
            writer.WriteValue(value.X.ToString(CultureInfo.InvariantCulture) + ";" + value.Y.ToString(CultureInfo.InvariantCulture));
        }

        public override ControlPoint ReadJson(JsonReader reader, Type objectType, ControlPoint existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Expects a string token holding at least two parts split on ';'; any parts after the
            // second are ignored.
            var parts = ((string)reader.Value).Split(new[] { ';' });
            return new ControlPoint(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }
}
