/*
 * Holds an axis calibration as an observable list of control points, each pairing a target
 * position with the measured actual position.
 */
namespace SimHub.Plugins.Motion.Geometry.AxisCalibration
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    public class AxisCalibration : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Get-only and created once, so bindings follow additions and removals through the
        /// collection's notifications rather than a replaced reference.
        /// </summary>
        public ObservableCollection<ControlPoint> ControlPoints { get; } = new ObservableCollection<ControlPoint>();
    }

    public class ControlPoint
    {
        public double TargetPosition { get; set; }
        public double ActualPosition { get; set; }
    }
}
