using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common
{
    /// <summary>
    /// How much of an effect (or of a whole output) goes to one channel: on/off, gain in percent,
    /// the motor frequency, and a short test pulse the screens trigger.
    /// </summary>
    public class EffectToChannel : INotifyPropertyChanged
    {
        private bool _IsEnabled = true;
        private double _Gain = 100;
        private int _Frequency = 50;
        private bool _OnlyWhenPressed;
        private bool _TestChannel;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on any change, so the map holding it can tell its outputs to remix.
        /// </summary>
        internal event System.EventHandler Changed;

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            Changed?.Invoke(this, System.EventArgs.Empty);
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            set { if (_IsEnabled == value) return; _IsEnabled = value; RaisePropertyChanged(nameof(IsEnabled)); }
        }

        public double Gain
        {
            get => _Gain;
            set { if (_Gain == value) return; _Gain = value; RaisePropertyChanged(nameof(Gain)); }
        }

        public int Frequency
        {
            get => _Frequency;
            set { if (_Frequency == value) return; _Frequency = value; RaisePropertyChanged(nameof(Frequency)); }
        }

        public bool OnlyWhenPressed
        {
            get => _OnlyWhenPressed;
            set { if (_OnlyWhenPressed == value) return; _OnlyWhenPressed = value; RaisePropertyChanged(nameof(OnlyWhenPressed)); }
        }

        [JsonIgnore]
        public bool TestChannel
        {
            get => _TestChannel;
            set { if (_TestChannel == value) return; _TestChannel = value; RaisePropertyChanged(nameof(TestChannel)); }
        }

        public EffectToChannel Clone() => new EffectToChannel { IsEnabled = IsEnabled, Gain = Gain, Frequency = Frequency, OnlyWhenPressed = OnlyWhenPressed };
    }
}
