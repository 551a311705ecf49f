/*
 * Base for post-processing filters that map an input to an output and show that mapping as a
 * sampled response curve in the editor. Subclasses supply GetOutput and can change the sampled
 * range. The curve is built on the first read of ResponseCurve and after that is rebuilt only
 * through UpdateResponseCurve. Settings links the filter to its owning effect settings and is kept
 * out of JSON, while FilterType, the runtime class name such as GammaFilter, is serialized.
 */
using System.Collections.Generic;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Utilities;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using OxyPlot;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.PostProcessing
{
    public abstract class FilterBase : EditableBase, INotifyPropertyChanged
    {
        private MotionEffectSettingsBase _settings;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [JsonIgnore]
        public MotionEffectSettingsBase Settings
        {
            get => _settings;
            set
            {
                // Assigning the same instance raises no change notification.
                if (Equals(_settings, value)) return;
                _settings = value;
                RaisePropertyChanged(nameof(Settings));
            }
        }

        public abstract double GetOutput(double input);

        private BulkObservableCollection<DataPoint> _responseCurve;

        public string FilterType => GetType().Name.ToString();

        [JsonIgnore]
        public virtual UserControl ResponseCurveEditor => new ResponseCurve
        {
            DataContext = this
        };

        [JsonIgnore]
        public BulkObservableCollection<DataPoint> ResponseCurve
        {
            get
            {
                if (_responseCurve == null)
                    UpdateResponseCurve(true);
                return _responseCurve;
            }

            set
            {
                if (Equals(_responseCurve, value)) return;
                _responseCurve = value;
                RaisePropertyChanged(nameof(ResponseCurve));
            }
        }

        [JsonIgnore]
        public virtual double HighSimulationBound => 1.0;

        [JsonIgnore]
        public virtual double LowSimulationBound => -1.0;

        public void UpdateResponseCurve(bool force = false)
        {
            // Until something has read ResponseCurve, updates that are not forced do nothing, so
            // changing filter parameters costs nothing while no curve is shown.
            if (_responseCurve == null && !force) return;

            var points = new List<KeyValuePair<double, double>>();
            for (var i = LowSimulationBound; i < HighSimulationBound; i += 0.01)
            {
                // Both axes are in percent, so an input of −1 is plotted at −100.
                points.Add(new KeyValuePair<double, double>(i * 100, GetOutput(i) * 100));
            }

            // Adding 0.01 repeatedly can stop just short of the upper bound, so a final point at
            // exactly 100 is added from GetOutput(1.0).
            points.Add(new KeyValuePair<double, double>(100, GetOutput(1.0) * 100));

            if (_responseCurve == null)
                _responseCurve = new BulkObservableCollection<DataPoint>();

            ResponseCurve.DoBulk(() =>
            {
                _responseCurve.Clear();
                points.ForEach(i => _responseCurve.Add(new DataPoint(i.Key, i.Value)));
            });
        }

        public virtual void SetDefaults()
        {
        }
    }
}
