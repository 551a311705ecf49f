/*
 * Holds the settings for one pedal channel: whether effects are blocked when the pedal is not
 * pressed, a minimum pressure, a testing gain, an external axis assignment and an optional spline
 * correction curve. ApplyFilter sends a value through the spline only when UseCorrectionCurve is
 * set. StartTest stamps the current UTC time, and IsTesting reads it. Values marked JsonIgnore
 * exist only at runtime and are not serialized.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.GenericResponseFilters;
using SimHub.Plugins.UI.Axis;
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.GenericMotors
{
    public class PedalSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool BlockEffectsWhenNotPressed { get; set; }

        public BlockingMode BlockingMode { get; set; }
        [JsonIgnore]
        public ChannelInformation ChannelInformation { get; set; }

        public double MinimumPressure { get; set; } = 2;
        public double TestingGain { get; set; } = 100;

        public AxisAssignment ExternalAxis { get; } = new AxisAssignment();
        
        public SplineFilter SplineFilter { get; } = new SplineFilter();


        [JsonIgnore]
        public double CurrentNativeValue { get; set; }

        /// <summary>
        /// Defaults to DateTime.MinValue, so IsTesting stays false until StartTest is first called.
        /// </summary>
        DateTime testStarted;
         

        internal void StartTest()
        {
            testStarted = DateTime.UtcNow;
        }

        internal double ApplyFilter(double v)
        {
            if(UseCorrectionCurve == false)
            {
                return v;
            }
            else
            {
                return SplineFilter.GetOutput(v);
            }
        }

        /// <summary>
        /// True for half a second after StartTest: a call at 10.0 s reads true up to 10.5 s.
        /// </summary>
        internal bool IsTesting => (DateTime.UtcNow - testStarted).TotalSeconds <= 0.5;

        [JsonIgnore]
        public bool AxisActive { get; set; }
        public bool UseCorrectionCurve { get; set; }
        [JsonIgnore]
        public double LastValue { get; internal set; }
    }

    public enum BlockingMode
    {
        Native,
        External
    }
}
