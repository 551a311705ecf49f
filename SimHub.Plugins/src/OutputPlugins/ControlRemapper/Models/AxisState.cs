/*
 * Tracks one raw axis and detects when it moves away from its resting position. Update normalizes
 * each raw sample into CurrentValue and learns an idle baseline in InitialValues. It also keeps a
 * rolling window of recent samples in CurrentValues and passes the baseline and the recent average
 * to AxisHelper.DetectMovement. After a movement is reported, calls in the next two seconds clear
 * both lists, so the baseline is relearned once that pause ends. ResetAxisDetection clears the
 * same state from outside.
 */
using MathNet.Numerics.Statistics;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    [AddINotifyPropertyChangedInterface]
    public sealed class AxisState : INotifyPropertyChanged
    {
        internal class AxisValue
        {
            public DateTime PlotDate { get; set; }
            public double Value { get; set; }
        }


        Axis _AxisName;
        public Axis AxisName
        {
            get => _AxisName;
            set
            {
                if (_AxisName == value)
                    return;

                _AxisName = value;
                RaisePropertyChanged(nameof(AxisName));
            }
        }

        double _CurrentValue;
        public double CurrentValue
        {
            get => _CurrentValue;
            set
            {
                if (_CurrentValue == value)
                    return;

                _CurrentValue = value;
                RaisePropertyChanged(nameof(CurrentValue));

            }
        }

        [JsonIgnore]
        public bool InitialValueSet = false;

        private List<double> CurrentValues = new List<double>();

        private List<double> InitialValues = new List<double>();

        bool _Initialized = false;
        public bool Initialized
        {
            get => _Initialized;
            private set
            {
                if (_Initialized == value)
                    return;
                _Initialized = value;
                RaisePropertyChanged(nameof(Initialized));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        DateTime lastDetect;
        public Movement Update(double value, bool trackMovements)
        {
            return UpdateInternal(value, trackMovements);
        }

        Movement UpdateInternal(double value, bool trackMovements)
        {

            // Dividing by 65535 maps raw 0 to 0.0 and raw 65535 to 1.0; raw 49151 gives about
            // 0.75.
            var normalizedValue = value / 65535;
            if (value != 32767)
            {
                // While tracking, only the first sample other than 32767 is stored here, since
                // Initialized turns true right after it and nothing here resets it.
                if (trackMovements)
                    if (!Initialized)
                    {
                        InitialValues.Add(normalizedValue);
                    }
                Initialized = true;
            }
            CurrentValue = normalizedValue;

            if (trackMovements && Initialized)
            {
                // lastDetect starts at DateTime.MinValue, so the first tracked call passes this
                // check. Each detection restamps it and opens a two-second pause.
                if ((DateTime.UtcNow - lastDetect).TotalSeconds > 2)
                {
                    // Both lists are only ever cleared together, so the window is empty here. The
                    // seeded idle value yields None on this call.
                    if (InitialValues.Count <= 0)
                    {
                        InitialValues.Add(CurrentValue);
                        Logging.Current.Info($"New idle value for {AxisName} {CurrentValue}");
                    }
                    else
                    {
                        CurrentValues.Add(CurrentValue);
                        // The window holds at most 600 samples. Once it is full and nearly
                        // constant, its mean replaces the baseline only if it is more than 0.1
                        // from the first baseline value: a baseline of 0.5 with a steady 0.65
                        // becomes 0.65.
                        while (CurrentValues.Count > 600)
                            CurrentValues.RemoveAt(0);
                        if (CurrentValues.Count == 600 && CurrentValues.StandardDeviation() < 0.0015259021896696422)
                        {
                            var newIdle = CurrentValues.Average();
                            if (Math.Abs(newIdle - InitialValues.First()) > 0.1)
                            {
                                Logging.Current.Info($"New idle value for {AxisName} {newIdle}");
                                InitialValues = new List<double> { newIdle };
                            }
                        }
                    }

                    // values is the same list as CurrentValues. The mean of its five newest
                    // samples is compared with the mean baseline, so fewer than five samples
                    // always return None.
                    var values = CurrentValues;
                    if (InitialValues.Count >= 1 && values.Count >= 5)
                    {
                        var initialValue = InitialValues.Average();
                        var movement = Enumerable.Reverse(values).Take(5).Average();
                        
                        var ret = AxisHelper.DetectMovement(initialValue, movement);
                        if (ret != Movement.None)
                            lastDetect = DateTime.UtcNow;
                        return ret;
                    }
                }
                else
                {
                    // During the pause, and whenever tracking is off, each call discards the
                    // baseline and the window.
                    ClearDetection();
                }
            }
            else
            {
                ClearDetection();
            }

            return Movement.None;
        }

        private void ClearDetection()
        {
            InitialValues.Clear();
            CurrentValues.Clear();
        }

        internal void ResetAxisDetection()
        {
            ClearDetection();
        }
    }

}
