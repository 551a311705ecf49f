/*
 * Holds one X/Y point of a spline curve. The woven property-change notification calls OnXChanged
 * or OnYChanged whenever a coordinate changes, and these ask the owning SplineFilter, if one is
 * set, to rebuild its interpolator.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Filters {
    [JsonConverter(typeof(ControlPointJsonConverter))]
    [AddINotifyPropertyChangedInterface]
    public class ControlPoint {
        private double _x;
        private double _y;
        private SplineFilter _Filter;

        public double X { get => _x; set => _x = value; }
        public double Y { get => _y; set => _y = value; }

        public void OnXChanged() {
            Filter?.LoadInterpolator();
        }

        public void OnYChanged() {
            Filter?.LoadInterpolator();
        }

        public ControlPoint() { }

        [JsonIgnore]
        public SplineFilter Filter {
            get => _Filter;
            set => _Filter = value;
        }

        /// <summary>
        /// Filter is still null while these setters run, so creating a point never reloads a
        /// spline.
        /// </summary>
        public ControlPoint(double X, double Y) {
            this.X = X;
            this.Y = Y;
        }
    }
}
