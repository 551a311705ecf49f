/*
 * Base for filters that map an input value to an output: subclasses implement GetOutput, and the
 * base samples it into the ResponseCurve collection for plotting. The curve is built lazily on
 * first read and rebuilt by DoUpdate and after deserialization. Rebuilding is skipped while
 * IsDeserializing is true, between the OnDeserializing and OnDeserialized callbacks, so
 * half-restored settings are never sampled. Subclasses hook those callbacks through Deserializing
 * and Deserialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using OxyPlot;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Utilities;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters;
using Newtonsoft.Json;
using PropertyChanged;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Filters {
    /// <summary>
    ///     Base for all filters.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    [Serializable]
    public abstract class FilterBase : EditableBase {
        private BulkObservableCollection<DataPoint> _responseCurve;
        private bool _isDeserializing;

        public string FilterType => GetType().Name.ToString();

        [JsonIgnore]
        public virtual System.Windows.Controls.UserControl ResponseCurveEditor => new UI.ResponseCurve() {
            DataContext = this
        };

        [JsonIgnore]
        public BulkObservableCollection<DataPoint> ResponseCurve {
            get {
                // While deserializing, UpdateResponseCurve returns early, so this getter can still
                // return null.
                if (_responseCurve == null) {
                    UpdateResponseCurve();
                }

                return _responseCurve;
            }

            set => _responseCurve = value;
        }

        [JsonIgnore]
        public virtual double HighSimulationBound => 1.0;
        [JsonIgnore]
        public virtual double LowSimulationBound => 0.0;

        [JsonIgnore]
        [AlsoNotifyFor(nameof(ResponseCurve))]
        protected bool IsDeserializing {
            get => _isDeserializing;
            private set => _isDeserializing = value;
        }

        public virtual void SetDefaults() {
        }

        public abstract double GetOutput(double input, bool simulation = false);

        /// <summary>
        /// A setting of the filter changed: raise its change and redraw the response curve.
        /// </summary>
        protected void DoUpdate(System.ComponentModel.PropertyChangedEventArgs e) {
            OnPropertyChanged(e.PropertyName);
            UpdateResponseCurve();
        }

        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context) {
            IsDeserializing = true;
            Deserializing();
        }

        protected virtual void Deserializing() {
        }

        [OnDeserialized()]
        internal void OnDeserializedMethod(StreamingContext context) {
            // Cleared first, since UpdateResponseCurve below would otherwise return without
            // rebuilding.
            IsDeserializing = false;
            Deserialized();
            UpdateResponseCurve();
        }

        protected virtual void Deserialized() {
        }

        public virtual int GetTestDuration() {
            return 750;
        }

        #region response curve

        public void UpdateResponseCurve() {
            if (IsDeserializing) {
                return;
            }

            // Every sample is computed before the collection is touched, so it is cleared and
            // refilled only after all GetOutput calls have returned.
            List<KeyValuePair<double, double>> newCurve = new List<KeyValuePair<double, double>>();
            // Inputs step by 0.01 from 0 up to HighSimulationBound and are plotted as percent;
            // with the default bound of 1.0, input 0.25 is plotted at X 25 with Y equal to
            // GetOutput(0.25, true).
            for (double i = 0; i <= HighSimulationBound / 0.01; i++) {
                newCurve.Add(new KeyValuePair<double, double>(i * 0.01 * 100.0, GetOutput(i * 0.01, true)));
            }

            if (_responseCurve == null) {
                _responseCurve = new BulkObservableCollection<DataPoint>();
            }

            ResponseCurve.DoBulk(() => {
                _responseCurve.Clear();
                newCurve.ForEach(i => _responseCurve.Add(new DataPoint(i.Key, i.Value)));
            });
        }

        #endregion
    }
}
