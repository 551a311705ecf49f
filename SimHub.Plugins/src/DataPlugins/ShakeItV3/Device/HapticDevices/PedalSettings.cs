/*
 * Holds one channel's haptic settings. These include persisted user choices such as minimum
 * pressure, blocking mode, test gain and frequency, and the correction curve. They also include
 * runtime values that the provider writes each frame for display: the native axis reading, whether
 * the axis is active, and the last gain sent. Every property raises PropertyChanged only when its
 * value actually changes. Members that depend on the device read through Owner to the owning
 * settings' provider, so setting Owner re-notifies them. Json attributes keep runtime and derived
 * values out of the saved data.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic;
using SimHub.Plugins.GenericResponseFilters;
using SimHub.Plugins.UI.Axis;
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices
{
    public class PedalSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The event's backing field is excluded from binary serialization, so listeners are never
        /// saved with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No extra hardware control by default; subclasses may return one.
        /// </summary>
        [JsonIgnore]
        public virtual Control HardwareSettingsControl => null;

        /// <summary>
        /// Starts as DateTime.MinValue, so IsTesting is false until StartTest is first called.
        /// </summary>
        private DateTime testStarted;

        public bool BlockEffectsWhenNotPressed
        {
            get => this.blockEffectsWhenNotPressed;
            set
            {
                if (this.blockEffectsWhenNotPressed == value)
                    return;

                this.blockEffectsWhenNotPressed = value;
                this.OnPropertyChanged(nameof(this.BlockEffectsWhenNotPressed));
            }
        }

        /// <summary>
        /// Private but serialized under the public name, so the saved data keeps the user's raw
        /// choice rather than the forced value that the public property reports.
        /// </summary>
        [JsonProperty("BlockingMode")]
        private BlockingMode _blockingMode
        {
            get => this.blockingMode;
            set
            {
                if (this.blockingMode == value)
                    return;

                this.blockingMode = value;
                this.OnPropertyChanged(nameof(this.BlockingMode));
                this.OnPropertyChanged(nameof(this._blockingMode));
            }
        }

        [JsonIgnore]
        public virtual BlockingMode BlockingMode
        {
            // Falls back to the stored choice when there is no owner or the owner has no provider.
            get => this.Owner?.MotorsWithFrequencyChannelsSettingsProvider?.GetForcedBlockingMode(this._blockingMode) ?? this._blockingMode;
            // The settings screen's choice is stored; a device with one blocking source still forces its own.
            set => this._blockingMode = value;
        }

        [JsonIgnore]
        public AxisAssignment ExternalAxis { get; } = new AxisAssignment();

        [JsonIgnore]
        public ChannelInformation ChannelInformation
        {
            get => this.channelInformation;
            set
            {
                if (object.Equals(this.channelInformation, value))
                    return;

                this.channelInformation = value;
                this.OnPropertyChanged(nameof(this.ChannelInformation));
            }
        }

        /// <summary>
        /// Defaults: minimum pressure 2 percent, test gain 100 percent, test frequency 30.
        /// </summary>
        private double minimumPressure = 2;
        private double testingGain = 100;
        private int testingFrequency = 30;

        /// <summary>
        /// Percentage of axis travel; UpdateOutput divides it by 100 before comparing it with the
        /// axis value.
        /// </summary>
        public double MinimumPressure
        {
            get => this.minimumPressure;
            set
            {
                if (minimumPressure == value)
                    return;

                minimumPressure = value;
                this.OnPropertyChanged(nameof(MinimumPressure));
            }
        }

        public double TestingGain
        {
            get => this.testingGain;
            set
            {
                if (this.testingGain == value)
                    return;

                this.testingGain = value;
                this.OnPropertyChanged(nameof(TestingGain));
            }
        }

        public int TestingFrequency
        {
            get => this.testingFrequency;
            set
            {
                if (this.testingFrequency == value)
                    return;

                this.testingFrequency = value;
                this.OnPropertyChanged(nameof(TestingFrequency));
            }
        }

        /// <summary>
        /// These three query the owner's provider on every read and dereference Owner and its
        /// provider directly, so they need both to be set.
        /// </summary>
        [JsonIgnore]
        public virtual bool HasFrequency => this.Owner.MotorsWithFrequencyChannelsSettingsProvider.HardwareFrequencyRange().HasFrequency;

        [JsonIgnore]
        public virtual int MaxFrequency => this.Owner.MotorsWithFrequencyChannelsSettingsProvider.HardwareFrequencyRange().Maximum;

        [JsonIgnore]
        public virtual int MinFrequency => this.Owner.MotorsWithFrequencyChannelsSettingsProvider.HardwareFrequencyRange().Minimum;

        private double currentNativeValue;

        [JsonIgnore]
        public double CurrentNativeValue
        {
            get => this.currentNativeValue;
            set
            {
                if (this.currentNativeValue == value)
                    return;
                
                this.currentNativeValue = value;
                OnPropertyChanged(nameof(CurrentNativeValue));
            }
        }

        /// <summary>
        /// Opens a half-second window in which IsTesting is true and UpdateOutput sends the test
        /// frequency and gain instead of live values; calling it again restarts the window.
        /// </summary>
        internal void StartTest()
        {
            this.testStarted = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns the value unchanged unless UseCorrectionCurve is on, in which case SplineFilter
        /// maps it; both live and test gains pass through here.
        /// </summary>
        internal double ApplyFilter(double v)
        {
            if (!this.UseCorrectionCurve)
                return v;
            return this.SplineFilter.GetOutput(v);
        }

        /// <summary>
        /// Compares UTC times, so local clock changes do not stretch or cut the window; it turns
        /// false 0.5 s after StartTest.
        /// </summary>
        internal bool IsTesting => (DateTime.UtcNow - this.testStarted).TotalSeconds <= 0.5;

        [JsonIgnore]
        public bool AxisActive
        {
            get => this.axisActive;
            set
            {
                if (axisActive == value)
                    return;

                axisActive = value;
                OnPropertyChanged(nameof(AxisActive));
            }
        }

        [JsonIgnore]
        public bool AxisAvailable
        {
            get => this.axisAvailable;
            set
            {
                if (this.axisAvailable == value)
                    return;

                this.axisAvailable = value;
                this.OnPropertyChanged(nameof(AxisAvailable));
            }
        }

        public bool UseCorrectionCurve
        {
            get => this.useCorrectionCurve;
            set
            {
                if (this.useCorrectionCurve == value)
                    return;

                this.useCorrectionCurve = value;
                this.OnPropertyChanged(nameof(UseCorrectionCurve));
            }
        }

        private double lastValue;

        [JsonIgnore]
        public double LastValue
        {
            get => this.lastValue;
            // Internal so that only the provider writes the gain it sent.
            internal set
            {
                if (this.lastValue == value)
                    return;

                this.lastValue = value;
                this.OnPropertyChanged(nameof(LastValue));
            }
        }

        /// <summary>
        /// One curve instance per channel object, used by ApplyFilter.
        /// </summary>
        public SplineFilter SplineFilter { get; } = new SplineFilter();

        [JsonIgnore]
        public HapticSettingsBase Owner
        {
            get => this.owner;
            internal set
            {
                // BlockingMode and the three frequency members derive from the owner's provider,
                // so a new owner re-notifies them before Owner itself.
                if (object.Equals(this.owner, value))
                    return;

                this.owner = value;
                this.OnPropertyChanged(nameof(BlockingMode));
                this.OnPropertyChanged(nameof(HasFrequency));
                this.OnPropertyChanged(nameof(MaxFrequency));
                this.OnPropertyChanged(nameof(MinFrequency));
                this.OnPropertyChanged(nameof(Owner));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the member the expression names (() => Member).
        /// </summary>
        protected void NotifyChange<T>(System.Linq.Expressions.Expression<Func<T>> property) => OnPropertyChanged(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);

        private bool blockEffectsWhenNotPressed;
        private BlockingMode blockingMode;
        private ChannelInformation channelInformation;
        private bool axisActive;
        /// <summary>
        /// AxisAvailable starts true.
        /// </summary>
        private bool axisAvailable = true;
        private bool useCorrectionCurve;
        private HapticSettingsBase owner;
    }
}
