/*
 * Holds three 3D points for one actuator's top link: its floor projection, its current position
 * and its neutral platform position. Each setter ignores a value equal to the stored one and
 * otherwise raises PropertyChanged. CurrentPosition also raises CurrentPositionChanged afterwards.
 * All three are left out of Newtonsoft.Json serialization.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators
{
    public class TopLinkConfig : INotifyPropertyChanged
    {
        private Point3D floorProjection;
        private Point3D currentPosition;
        private Point3D neutralPlatformPosition;

        public event EventHandler CurrentPositionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// FloorProjection has a public setter; the other two can be set only from inside this
        /// assembly.
        /// </summary>
        [JsonIgnore]
        public Point3D FloorProjection
        {
            get => floorProjection;

            set
            {
                // Point3D equality compares X, Y and Z exactly, so even a tiny difference counts
                // as a change and raises the event.
                if (Point3D.Equals(floorProjection, value))
                {
                    return;
                }

                floorProjection = value;
                OnPropertyChanged(nameof(FloorProjection));
            }
        }
        [JsonIgnore]
        public Point3D CurrentPosition
        {
            get => currentPosition;

            internal set
            {
                if (Point3D.Equals(currentPosition, value))
                {
                    return;
                }

                currentPosition = value;
                OnPropertyChanged(nameof(CurrentPosition));
                // Raised after PropertyChanged, for listeners that only care about position moves.
                CurrentPositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [JsonIgnore]
        public Point3D NeutralPlatformPosition
        {
            get => neutralPlatformPosition;

            internal set
            {
                if (Point3D.Equals(neutralPlatformPosition, value))
                {
                    return;
                }

                neutralPlatformPosition = value;
                OnPropertyChanged(nameof(NeutralPlatformPosition));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The event carries just the property name; readers get the new value from the
            // property itself.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
