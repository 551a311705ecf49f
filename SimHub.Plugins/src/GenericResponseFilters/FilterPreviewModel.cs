/*
 * Samples a filter's output across its simulation bounds into a bindable response curve for
 * plotting, and reports whether that curve never decreases. The constructor subscribes weakly to
 * the filter's SettingsChanged event, so each settings change rebuilds the curve through
 * UpdateResponseCurve, while the ResponseCurve getter builds it lazily on first read. Points are
 * scaled by 100 on both axes and replace the contents of the existing collection in one bulk
 * operation.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using OxyPlot;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.GenericResponseFilters
{
    public class FilterPreviewModel : INotifyPropertyChanged
    {
        private bool _isRaising = true;
        private BulkObservableCollection<DataPoint> _responseCurve;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public FilterPreviewModel(FilterBase filter)
        {
            this.Filter = filter;
            // The weak subscription means the filter's event does not by itself keep this model
            // alive.
            WeakEventManager<FilterBase, EventArgs>.AddHandler(filter, nameof(FilterBase.SettingsChanged), SettingsChanged);
        }

        private void SettingsChanged(object sender, EventArgs e)
        {
            UpdateResponseCurve();
        }

        [JsonIgnore]
        public virtual UserControl ResponseCurveEditor
        {
            get { return new ResponseCurve() { DataContext = this }; }
        }

        [JsonIgnore]
        public BulkObservableCollection<DataPoint> ResponseCurve
        {
            get
            {
                if (this._responseCurve == null)
                    this.UpdateResponseCurve();
                return this._responseCurve;
            }
            set
            {
                if (object.Equals(this._responseCurve, value))
                    return;
                this._responseCurve = value;
                this.OnPropertyChanged();
            }
        }

        public void UpdateResponseCurve()
        {
            var responseStorage = new List<KeyValuePair<double, double>>();
            var lastResult = 0d;
            var isRaising = true;

            // Steps by 0.005, so the default bounds 0 to 1 give about 201 samples; accumulated
            // floating-point error can push the final step just past the high bound and skip it.
            for (double responseX = this.Filter.LowSimulationBound; responseX <= this.Filter.HighSimulationBound; responseX += 0.005)
            {
                double result = this.Filter.GetOutput(responseX) * 100d;
                responseStorage.Add(new KeyValuePair<double, double>(responseX * 100d, result));
                // Any drop between consecutive samples marks the curve as not rising; the first
                // sample is compared against 0.
                if (result < lastResult)
                    isRaising = false;
                lastResult = result;
            }

            // When the high bound is not 1, an extra point at x=100 is appended using the output
            // for input 1.
            if (this.Filter.HighSimulationBound != 1)
                responseStorage.Add(new KeyValuePair<double, double>(100, this.Filter.GetOutput(1) * 100d));

            this.IsRaising = isRaising;

            if (_responseCurve is null)
                _responseCurve = new BulkObservableCollection<DataPoint>();

            // Clearing and refilling happen on the same collection instance, so anything bound to
            // it keeps a valid reference.
            this.ResponseCurve.DoBulk(() =>
            {
            _responseCurve?.Clear();

            responseStorage.ForEach(i =>
            {
                _responseCurve?.Add(new DataPoint(i.Key, i.Value));
            });
            });
        }

        public FilterBase Filter { get; }

        public bool IsRaising
        {
            get { return this._isRaising; }
            private set
            {
                if (this._isRaising == value)
                    return;
                this._isRaising = value;
                this.OnPropertyChanged();
            }
        }
    }
}
