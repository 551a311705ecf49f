/*
 * Holds the live state and settings of one YawVR device and tells listeners when any of it
 * changes. Each setter compares the new value with the stored one and raises PropertyChanged with
 * a cached event-args instance only when they differ, so bound views see real changes only.
 * Tracker angles, battery and the device are marked JsonIgnore and stay out of JSON, while the
 * power, limit and capability properties and the public fields are written out. The TCP protocol
 * code fills the limits from device replies and uses WaitingForAllParams to decide how much of a
 * parameter reply to apply.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
    using Newtonsoft.Json;
    using System.Runtime.CompilerServices;

    public class YawVRStatus : INotifyPropertyChanged
    {
        private double? _TrackerYaw;
        /// <summary>
        /// The attribute targets the compiler-generated delegate field behind the event, so
        /// subscribers are not carried along by binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public double? TrackerYaw {
            get { return _TrackerYaw; }
            set
            {
                // Static Equals treats null and null as equal, so clearing an already empty value
                // raises nothing.
                if (Equals(_TrackerYaw, value))
                    return;

                _TrackerYaw = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.TrackerYaw);
            }
        }
        private double? _TrackerYawContinuous;
        [JsonIgnore]
        public double? TrackerYawContinuous { 
            get
            {
                return _TrackerYawContinuous;
            }
            set
            {
                if (Equals(_TrackerYawContinuous, value))
                    return;

                _TrackerYawContinuous = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.TrackerYawContinuous);
            }
        }
        private double _PrevTrackerYawContinuous;
        [JsonIgnore]
        public double PrevTrackerYawContinuous
        {
            get
            {
                return _PrevTrackerYawContinuous;
            }
            set
            {
                // Plain == on doubles: NaN never equals itself, so assigning NaN raises the event
                // every time.
                if (_PrevTrackerYawContinuous == value)
                    return;

                _PrevTrackerYawContinuous = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.PrevTrackerYawContinuous);
            }
        }
        private double _YawOffset;
        [JsonIgnore]
        public double YawOffset
        {
            get
            {
                return _YawOffset;
            }
            set
            {
                if (_YawOffset == value)
                    return;

                _YawOffset = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.YawOffset);
            }
        }
        private double? _TrackerPitch;
        [JsonIgnore]
        public double? TrackerPitch
        {
            get { return _TrackerPitch; }
            set
            {
                if (Equals(_TrackerPitch, value))
                    return;

                _TrackerPitch = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.TrackerPitch);
            }
        }
        private double? _TrackerRoll;
        [JsonIgnore]
        public double? TrackerRoll
        {
            get { return _TrackerRoll; }
            set
            {
                if (Equals(_TrackerRoll, value))
                    return;

                _TrackerRoll = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.TrackerRoll);
            }
        }
        private double _TrackerBattery;
        [JsonIgnore]
        public double TrackerBattery
        {
            get { return _TrackerBattery; }
            set
            {
                if (_TrackerBattery == value)
                    return;

                _TrackerBattery = value;

                // BatteryPercent has no setter and is computed from this value, so its change is
                // announced here as well.
                this.OnPropertyChanged(PropertyChangedEventArgsCache.BatteryPercent);
                this.OnPropertyChanged(PropertyChangedEventArgsCache.TrackerBattery);
            }
        }
        /// <summary>
        /// Three slots filled by the TCP temperature reply; writing into the array raises no event,
        /// so CalculateMaxTemperature must follow to publish MaxTemp.
        /// </summary>
        [JsonIgnore] public double[] temps = new double[3];
        public float[] sim_offsets = new float[3];

        private int? _Power;
        public int? Power {
            get { return _Power; }
            set
            {
                if (Equals(_Power, value))
                    return;

                _Power = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.Power);
            }
        }

        private double? _PitchLimitF;
        public double? PitchLimitF {
            get { return _PitchLimitF; }
            set
            {
                if (Equals(_PitchLimitF, value))
                    return;

                _PitchLimitF = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.PitchLimitF);
            }
        }
        private double? _PitchLimitB;
        public double? PitchLimitB { 
            get { return _PitchLimitB; }
            set
            {
                if (Equals(_PitchLimitB, value))
                    return;

                _PitchLimitB = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.PitchLimitB);
            }
        }
        private double? _RollLimit;
        public double? RollLimit { 
            get { return _RollLimit; }
            set
            {
                if (Equals(_RollLimit, value))
                    return;

                _RollLimit = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.RollLimit);
            }
        }
        private double? _YawLimit;
        public double? YawLimit { 
            get { return _YawLimit; }
            set
            {
                if (Equals(_YawLimit, value))
                    return;

                _YawLimit = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.YawLimit);
            }
        }
        [JsonIgnore]
        public float BatteryPercent
        {
            get
            {
                // Maps TrackerBattery linearly so that 3.0 gives 0 and 4.1 gives 100, applies
                // ClampBetween with bounds 0 and 100, then drops the fraction; for example 3.55
                // gives 0.55 / 1.1 * 100 = 50.
                return (int)Helpers.ClampBetween((float)((TrackerBattery - 3.0) / 1.1) * 100f, 0f, 100f);
            }
        }

        public void CalculateMaxTemperature()
        {
            // temps always has three entries, so Max never sees an empty sequence; the private
            // setter raises the change only when the maximum moves.
            MaxTemp = temps.Max();
        }

        /// <summary>
        /// Set true by GetSimulatorParams before a parameter request; while true, the next 0x32
        /// reply fills every limit and then clears it, after which such replies update only Power.
        /// </summary>
        public bool WaitingForAllParams = true;

        private bool _HasYawLimit;
        public bool HasYawLimit { 
            get { return _HasYawLimit; }
            set
            {
                if (_HasYawLimit == value)
                    return;

                _HasYawLimit = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.HasYawLimit);
            }
        }

        private bool _HasVibration;
        public bool HasVibration { 
            get { return _HasVibration; }
            set
            {
                if (_HasVibration == value)
                    return;

                _HasVibration = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.HasVibration);
            }
        }

        private byte _VibrationLimit;
        public byte VibrationLimit { 
            get { return _VibrationLimit; }
            set
            {
                if (_VibrationLimit == value)
                    return;

                _VibrationLimit = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.VibrationLimit);
            }
        }
        private float _YawReturn;
        public float YawReturn {
            get { return _YawReturn; }
            set
            {
                if (_YawReturn == value)
                    return;

                _YawReturn = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.YawReturn);
            }
        }

        /// <summary>
        /// The full 0x32 parse reads YawDevice.DeviceType, so this must be assigned before
        /// parameter replies arrive.
        /// </summary>
        private YawDevice _YawDevice;
        [JsonIgnore]
        public YawDevice YawDevice
        {
            get => _YawDevice;
            set
            {
                if (Equals(_YawDevice, value))
                    return;

                _YawDevice = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.YawDevice);
            }
        }

        private double _MaxTemp;
        public double MaxTemp {
            get { return _MaxTemp; }
            private set
            {
                if (_MaxTemp == value)
                    return;

                _MaxTemp = value;

                this.OnPropertyChanged(PropertyChangedEventArgsCache.MaxTemp);
            }
        }
        public bool PositionReceived = false;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional call skips raising when nobody subscribed; handlers run
            // synchronously on the thread that set the property, such as the one running
            // ReceiveTCPData.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
