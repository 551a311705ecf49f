/*
 * Describes a zoomed window over chart data as a point range plus a time range in milliseconds,
 * with TimeSpan views of the times and of their difference for display. Each setter returns early
 * when the value is unchanged and otherwise raises PropertyChanged. The time setters also announce
 * the derived TimeSpan properties, because those have no setters of their own to notify binding.
 */
using PropertyChanged;
using System;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Class is used as data view model, properties should be made serializable
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ChartZoom : System.ComponentModel.INotifyPropertyChanged
    {
        private int startPoint;
        private int endPoint;

        private double startTime;
        private double endTime;

        public int StartPoint
        {
            get => startPoint;
            set
            {
                if (startPoint == value)
                {
                    return;
                }
                startPoint = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(StartPoint)));
            }
        }

        public int EndPoint
        {
            get => endPoint;
            set
            {
                if (endPoint == value)
                {
                    return;
                }
                endPoint = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(EndPoint)));
            }
        }

        /// <summary>
        /// Only code in the same assembly can move the time range, while point indices can be set
        /// by any caller.
        /// </summary>
        public double StartTime
        {
            get => startTime;
            internal set
            {
                // This is an exact double comparison, so any different value, however small the
                // difference, raises the events.
                if (startTime == value)
                {
                    return;
                }
                startTime = value;
                // The derived properties are announced before StartTime itself; without these two
                // lines, bound start and duration displays would stay stale.
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(StartTimeTS)));
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(DurationTS)));
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(StartTime)));
            }
        }

        public TimeSpan StartTimeTS => TimeSpan.FromMilliseconds(StartTime);

        public TimeSpan EndTimeTS => TimeSpan.FromMilliseconds(EndTime);

        public double EndTime
        {
            get => endTime;
            internal set
            {
                if (endTime == value)
                {
                    return;
                }
                endTime = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(EndTimeTS)));
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(DurationTS)));
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(EndTime)));
            }
        }

        /// <summary>
        /// For example, StartTime 1500 and EndTime 4000 give 2.5 seconds. Nothing here keeps
        /// EndTime at or above StartTime, so a reversed range yields a negative span.
        /// </summary>
        public TimeSpan DurationTS => TimeSpan.FromMilliseconds(EndTime - StartTime);

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
