/*
 * Stores the settings of one PWM gauge: a source value range (default 10 to 290), a matching
 * output range (default 34 to 367), the live value and output, and a test mode with a percentage.
 * The range settings are written to JSON, while the live readouts and test controls are marked
 * JsonIgnore and come back at their initializer defaults after loading. Every setter skips
 * unchanged values and otherwise raises PropertyChanged for binding.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using SimHub.Plugins.Styles;
using GameReaderCommon;
using System.Windows;
using SimHub.Plugins.OutputPlugins.Dash;
using ACSerialDash.Internals;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    public class PWMGaugeSettings : INotifyPropertyChanged
    {
        private double _MaxValue = 290;
        /// <summary>
        /// The guard compares with ==, so assigning NaN always counts as a change because NaN never
        /// equals itself.
        /// </summary>
        public double MaxValue { get { return _MaxValue; } set { if (_MaxValue == value) { return; } _MaxValue = value; OnPropertyChanged(BindableProperties.MaxValue); } }

        private double _MaxValueOutput = 367;
        public double MaxValueOutput { get { return _MaxValueOutput; } set { if (_MaxValueOutput == value) { return; } _MaxValueOutput = value; OnPropertyChanged(BindableProperties.MaxValueOutput); } }

        private double _CurrentOutput;
        /// <summary>
        /// Not persisted; after deserialization it reads 0 until it is set again.
        /// </summary>
        [JsonIgnore]
        public double CurrentOutput { get { return _CurrentOutput; } set { if (_CurrentOutput == value) { return; } _CurrentOutput = value; OnPropertyChanged(BindableProperties.CurrentOutput); } }

        private double _CurrentValue;
        [JsonIgnore]
        public double CurrentValue { get { return _CurrentValue; } set { if (_CurrentValue == value) { return; } _CurrentValue = value; OnPropertyChanged(BindableProperties.CurrentValue); } }

        private double _MinValue = 10;
        public double MinValue { get { return _MinValue; } set { if (_MinValue == value) { return; } _MinValue = value; OnPropertyChanged(BindableProperties.MinValue); } }

        private double _MinValueOutput = 34;
        public double MinValueOutput { get { return _MinValueOutput; } set { if (_MinValueOutput == value) { return; } _MinValueOutput = value; OnPropertyChanged(BindableProperties.MinValueOutput); } }

        private bool _TestMode = false;
        /// <summary>
        /// Not persisted, so a reloaded gauge always starts with test mode off.
        /// </summary>
        [JsonIgnore]
        public bool TestMode { get { return _TestMode; } set { if (_TestMode == value) { return; } _TestMode = value; OnPropertyChanged(BindableProperties.TestMode); } }

        private double _TestPercent = 50;
        /// <summary>
        /// Defaults to 50 on every load since it is not persisted.
        /// </summary>
        [JsonIgnore]
        public double TestPercent { get { return _TestPercent; } set { if (_TestPercent == value) { return; } _TestPercent = value; OnPropertyChanged(BindableProperties.TestPercent); } }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) { PropertyChanged?.Invoke(this, eventArgs); }
    }
}
