/*
 * Holds the on/off state of a correction-curve filter and the GammaFilter instance it carries, and
 * notifies bound views of changes. IsFilterActive combines FilterAdded and IsEnabled, is notified
 * by both setters, and is left out of JSON.
 */
using GameReaderCommon;
using log4net;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.PostProcessing;
using TaltaZa;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Contracts
{
    public class CorrectionCurve : INotifyPropertyChanged, IActivableFilter
    {
        private bool _filterAdded = true;

        private bool _isEnabled;


        /// <summary>
        /// When the JSON has no IsEnabled value, Newtonsoft sets it to true. An instance built in
        /// code without deserialization starts with the field's value of false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(true)]
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                RaisePropertyChanged("IsFilterActive");
                RaisePropertyChanged("IsEnabled");
            }
        }

        public bool FilterAdded
        {
            get
            {
                return _filterAdded;
            }
            set
            {
                if (_filterAdded == value)
                {
                    return;
                }

                _filterAdded = value;
                RaisePropertyChanged("IsFilterActive");
                RaisePropertyChanged("FilterAdded");
            }
        }

        [JsonIgnore]
        public bool IsFilterActive => FilterAdded && IsEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is created once with the object and has no setter, so the reference never changes.
        /// </summary>
        public GammaFilter GammaFilter { get; } = new GammaFilter();

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
