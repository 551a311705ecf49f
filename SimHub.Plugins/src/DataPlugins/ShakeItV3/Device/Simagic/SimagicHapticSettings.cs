/*
 * Stores the user settings for haptic pedals: serial selection, an inversion flag, and one
 * PedalSettings per channel index, which hold blocking, test and correction-curve options.
 * Per-channel entries live in a concurrent dictionary and are created on first request, so any
 * index yields settings even before it is configured. A provider attaches its channel list and
 * itself through the chained SetChannels and SetProvider calls; both are JSON-ignored, so only the
 * tuning values persist. PedalSettings also carries runtime values such as the live axis reading,
 * active state and last output gain, which the output loop writes and bound views observe.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.GenericResponseFilters;
using SimHub.Plugins.UI.Axis;


namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic
{
    public class SimagicHapticSettings: AbstractSettingsBase
    {
        private SimagicMotorsWithFrequencyChannelsSettingsProvider simagicMotorsWithFrequencyChannelsSettingsProvider;
        private bool   _isInverted;
        private string _serialNumber;
        private bool   _useRequestedSerial;
        private List<ChannelInformation> _channels = new List<ChannelInformation>();

        /// <summary>
        /// Keyed by channel index; the shown code never removes entries, so settings for indices
        /// beyond the current channel list remain stored.
        /// </summary>
        public ConcurrentDictionary<int, PedalSettings> PedalSettings { get; } = new ConcurrentDictionary<int, PedalSettings>();


        [Newtonsoft.Json.JsonIgnore]
        public SimagicMotorsWithFrequencyChannelsSettingsProvider SimagicMotorsWithFrequencyChannelsSettingsProvider
        {
            get => simagicMotorsWithFrequencyChannelsSettingsProvider;
            private set
            {
                if (Equals(simagicMotorsWithFrequencyChannelsSettingsProvider, value))
                {
                    return;
                }
                simagicMotorsWithFrequencyChannelsSettingsProvider = value;
                OnPropertyChanged(nameof(SimagicMotorsWithFrequencyChannelsSettingsProvider));
            }
        }

        public bool IsInverted
        {
            get => _isInverted;
            set
            {
                if (_isInverted == value)
                {
                    return;
                }
                _isInverted = value;
                OnPropertyChanged(nameof(IsInverted));
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        public bool UseRequestedSerial
        {
            get => _useRequestedSerial;
            set
            {
                if (_useRequestedSerial == value)
                {
                    return;
                }
                _useRequestedSerial = value;
                OnPropertyChanged(nameof(UseRequestedSerial));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public List<ChannelInformation> Channels
        {
            get => _channels;
            private set
            {
                if (Equals(_channels, value))
                {
                    return;
                }
                _channels = value;
                OnPropertyChanged(nameof(Channels));
            }
        }

        /// <summary>
        /// GetOrAdd returns the existing entry or inserts a new default one, so repeated calls for
        /// an index share one instance.
        /// </summary>
        public PedalSettings GetPedalsSettings(int index)
        {
            return PedalSettings.GetOrAdd(index, k => new PedalSettings());
        }

        /// <summary>
        /// Yields one entry per channel, in channel order, creating missing ones; entries stored
        /// for higher indices are not included.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IEnumerable<PedalSettings> Settings
        {
            get
            {
                var idx = 0;
                foreach (var _ in Channels)
                {
                    yield return GetPedalsSettings(idx);
                    idx++;
                }
            }
        }
        /// <summary>
        /// Links each channel's information to the pedal settings at the same position, so that
        /// with two channels indices 0 and 1 receive them; returns this for chaining.
        /// </summary>
        internal SimagicHapticSettings SetChannels(List<ChannelInformation> channels)
        {
            Channels = channels;
            var index = 0;
            foreach (var settings in channels)
            {
                GetPedalsSettings(index).ChannelInformation = settings;
                index++;
            }

            return this;
        }

        internal SimagicHapticSettings SetProvider(SimagicMotorsWithFrequencyChannelsSettingsProvider simagicProvider)
        {
            SimagicMotorsWithFrequencyChannelsSettingsProvider = simagicProvider;
            return this;
        }

        /// <summary>
        /// Requires SetProvider to have been called first, because the lookup is delegated to the
        /// attached provider.
        /// </summary>
        internal IEnumerable<string> GetSerialNumbers()
        {
            return SimagicMotorsWithFrequencyChannelsSettingsProvider.GetSerialNumbers();
        }
    }

    /// <summary>
    /// Tuning and live state for one channel; the output loop reads the blocking, pressure and test
    /// options and writes CurrentNativeValue, AxisActive and LastValue back.
    /// </summary>
    public class PedalSettings: System.ComponentModel.INotifyPropertyChanged
    {
        private bool _blockEffectsWhenNotPressed;
        private BlockingMode _blockingMode;
        private ChannelInformation _channelInformation;
        private double _currentNativeValue;
        /// <summary>
        /// Percentage of axis travel; the output loop divides it by 100 before comparing it with
        /// the axis reading.
        /// </summary>
        private double _minimumPressure = 2;
        /// <summary>
        /// Left at DateTime.MinValue until StartTest runs, so IsTesting is false at first.
        /// </summary>
        private DateTime testStarted;
        /// <summary>
        /// Percentage; divided by 100 to give the gain sent during a test.
        /// </summary>
        private double _testingGain = 100;
        private int _testingFrequency = 30;
        private bool _axisActive;
        private bool _useCorrectionCurve;
        private double _lastValue;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public AxisAssignment ExternalAxis { get; } = new AxisAssignment();
        public SplineFilter SplineFilter { get; } = new SplineFilter();

        public bool BlockEffectsWhenNotPressed
        {
            get => _blockEffectsWhenNotPressed;
            set
            {
                if (_blockEffectsWhenNotPressed == value)
                {
                    return;
                }
                _blockEffectsWhenNotPressed = value;
                OnPropertyChanged(nameof(BlockEffectsWhenNotPressed));
            }
        }

        public BlockingMode BlockingMode
        {
            get => _blockingMode;
            set
            {
                if (_blockingMode == value)
                {
                    return;
                }
                _blockingMode = value;
                OnPropertyChanged(nameof(BlockingMode));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ChannelInformation ChannelInformation
        {
            get => _channelInformation;
            set
            {
                if (Equals(_channelInformation, value))
                {
                    return;
                }
                _channelInformation = value;
                OnPropertyChanged(nameof(ChannelInformation));
            }
        }

        public double MinimumPressure
        {
            get => _minimumPressure;
            set
            {
                if (_minimumPressure == value)
                {
                    return;
                }
                _minimumPressure = value;
                OnPropertyChanged(nameof(MinimumPressure));
            }
        }

        public double TestingGain
        {
            get => _testingGain;
            set
            {
                if (_testingGain == value)
                {
                    return;
                }
                _testingGain = value;
                OnPropertyChanged(nameof(TestingGain));
            }
        }

        public int TestingFrequency
        {
            get => _testingFrequency;
            set
            {
                if (_testingFrequency == value)
                {
                    return;
                }
                _testingFrequency = value;
                OnPropertyChanged(nameof(TestingFrequency));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public double CurrentNativeValue
        {
            get => _currentNativeValue;
            set
            {
                if (_currentNativeValue == value)
                {
                    return;
                }
                _currentNativeValue = value;
                OnPropertyChanged(nameof(CurrentNativeValue));
            }
        }

        internal void StartTest()
        {
            testStarted = DateTime.UtcNow;
        }

        /// <summary>
        /// Passes values through unchanged unless the correction curve is enabled, in which case
        /// the spline filter maps them.
        /// </summary>
        internal double ApplyFilter(double v)
        {
            return UseCorrectionCurve ? SplineFilter.GetOutput(v) : v;
        }

        /// <summary>
        /// True for half a second after StartTest; for example, a test started at t=0 is still
        /// running at t=0.4 s and has ended at t=0.6 s.
        /// </summary>
        internal bool IsTesting => (DateTime.UtcNow - testStarted).TotalSeconds <= 0.5;

        [Newtonsoft.Json.JsonIgnore]
        public bool AxisActive
        {
            get => _axisActive;
            set
            {
                if (_axisActive == value)
                {
                    return;
                }
                _axisActive = value;
                OnPropertyChanged(nameof(AxisActive));
            }
        }

        public bool UseCorrectionCurve
        {
            get => _useCorrectionCurve;
            set
            {
                if (_useCorrectionCurve == value)
                {
                    return;
                }
                _useCorrectionCurve = value;
                OnPropertyChanged(nameof(UseCorrectionCurve));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public double LastValue
        {
            get => _lastValue;
            internal set
            {
                if (_lastValue == value)
                {
                    return;
                }
                _lastValue = value;
                OnPropertyChanged(nameof(LastValue));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
