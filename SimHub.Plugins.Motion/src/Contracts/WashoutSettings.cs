/*
 * Defines washout settings with three intensity modes. Each mode is a WashoutModeValue that scales
 * its base and maximum washout by a fixed multiplier. WashoutSettings owns the three mode objects
 * and picks one through WashoutMultiplierMode. It forwards every PropertyChanged, from itself and
 * from the mode objects, to the single WashoutSettingsChanged event. ComputeEffectiveWashout
 * returns the selected mode's washout; when adaptive washout is on, it instead blends from the
 * base toward the maximum along a smooth ramp over a normalized distance.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Contracts
{
    /// <summary>
    /// Selects which of the three mode objects CurrentWashout returns.
    /// </summary>
    public enum WashoutMultiplierMode
    {
        Soft = 0,
        Strong = 1,
        Extreme = 2
    }

    public class WashoutModeValue : INotifyPropertyChanged
    {
        private double _baseWashout = 50d;
        private double _maxWashout = 70d;

        public WashoutModeValue(double multiplier, string letter)
        {
            Multiplier = multiplier;
            Letter = letter;
        }

        /// <summary>
        /// Multiplapier (x1, x6, x10)
        /// </summary>
        [JsonIgnore]
        public double Multiplier { get; }

        /// <summary>
        /// Values equal to the default are left out of JSON. The field initializers must therefore
        /// match the DefaultValue attributes for a value to load back unchanged.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(50d)]
        public double BaseWashout
        {
            get
            {
                return _baseWashout;
            }
            set
            {
                if (_baseWashout == value)
                {
                    return;
                }

                _baseWashout = value;
                // Both effective values depend on BaseWashout, so both are notified.
                RaisePropertyChanged(nameof(EffectiveWashout));
                RaisePropertyChanged(nameof(EffectiveMaxWashout));
                RaisePropertyChanged(nameof(BaseWashout));
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(70d)]
        public double MaxWashout
        {
            get
            {
                return _maxWashout;
            }
            set
            {
                if (_maxWashout == value)
                {
                    return;
                }

                _maxWashout = value;
                RaisePropertyChanged(nameof(EffectiveMaxWashout));
                RaisePropertyChanged(nameof(MaxWashout));
            }
        }

        [JsonIgnore]
        public double EffectiveWashout => BaseWashout * Multiplier;

        [JsonIgnore]
        public double EffectiveMaxWashout => Math.Max(MaxWashout, BaseWashout) * Multiplier;

        [JsonIgnore]
        public string Letter { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class WashoutSettings : INotifyPropertyChanged, IActivableFilter
    {
        private bool _enableWashout;
        private bool _enableAdapativeWashout;

        private WashoutMultiplierMode _washoutMultiplierMode;
        private bool _filterAdded = true;

        /// <summary>
        /// The multipliers are 1, 6 and 10, and the Letter is empty for Soft and S or E for the
        /// others. These objects are fixed for the lifetime of the instance, so the handlers
        /// attached in the constructor stay attached.
        /// </summary>
        public WashoutModeValue SoftValue { get; } = new WashoutModeValue(1, "");

        public WashoutModeValue StrongValue { get; } = new WashoutModeValue(6, "S");

        public WashoutModeValue ExtremeValue { get; } = new WashoutModeValue(10, "E");

        public WashoutSettings()
        {
            // Each forwarded PropertyChanged raises WashoutSettingsChanged once, so a single
            // assignment can raise it several times; setting BaseWashout raises it three times.
            PropertyChanged += (s, e) => WashoutSettingsChanged?.Invoke(this, EventArgs.Empty);
            SoftValue.PropertyChanged += (s, e) => WashoutSettingsChanged?.Invoke(this, EventArgs.Empty);
            StrongValue.PropertyChanged += (s, e) => WashoutSettingsChanged?.Invoke(this, EventArgs.Empty);
            ExtremeValue.PropertyChanged += (s, e) => WashoutSettingsChanged?.Invoke(this, EventArgs.Empty);

        }

        /// <summary>
        /// Enables Basic Washout mode
        /// </summary>
        public bool EnableWashout
        {
            get
            {
                return _enableWashout;
            }
            set
            {
                if (_enableWashout == value)
                {
                    return;
                }

                _enableWashout = value;
                RaisePropertyChanged("IsFilterActive");
                RaisePropertyChanged("EnableWashout");
            }
        }

        //washout mode letter S or E
        public WashoutMultiplierMode WashoutMultiplierMode
        {
            get
            {
                return _washoutMultiplierMode;
            }
            set
            {
                if (_washoutMultiplierMode == value)
                {
                    return;
                }


                _washoutMultiplierMode = value;
                // CurrentWashout is derived from the mode, so listeners are told to fetch the
                // newly selected mode object.
                RaisePropertyChanged("CurrentWashout");
                RaisePropertyChanged("WashoutMultiplierMode");
            }
        }

        public bool EnableAdapativeWashout
        {
            get
            {
                return _enableAdapativeWashout;
            }
            set
            {
                if (_enableAdapativeWashout == value)
                {
                    return;
                }

                _enableAdapativeWashout = value;
                RaisePropertyChanged("EnableAdapativeWashout");
            }
        }
        [JsonIgnore]
        public WashoutModeValue CurrentWashout
        {
            get
            {
                switch (WashoutMultiplierMode)
                {
                    case WashoutMultiplierMode.Strong:
                        {
                            return StrongValue;
                        }
                    case WashoutMultiplierMode.Extreme:
                        {
                            return ExtremeValue;
                        }
                    // Soft, and any value outside the enum's named members, falls through to
                    // SoftValue.
                    default:
                        {
                            return SoftValue;
                        }
                }
            }
        }

        public event EventHandler WashoutSettingsChanged;

        [JsonIgnore]
        public bool IsFilterActive => FilterAdded && EnableWashout;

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
                RaisePropertyChanged(nameof(IsFilterActive));
                RaisePropertyChanged(nameof(FilterAdded));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// EnableWashout and FilterAdded are not consulted here, so callers check IsFilterActive
        /// themselves.
        /// </summary>
        public double ComputeEffectiveWashout(double normalizedDistance)
        {
            WashoutModeValue mode = CurrentWashout;

            // Without adaptive washout the distance is ignored, and the result is the mode's fixed
            // EffectiveWashout.
            if (!EnableAdapativeWashout)
                return mode.EffectiveWashout;

            normalizedDistance = normalizedDistance.Clamp(0.0, 1.0);

            double ramped = SoftAdaptiveRamp(normalizedDistance);

            // For example, Strong mode with base 50 and max 70 gives 300 and 420. At distance 0.5
            // the ramp is 0.3125, so the result is 300 + 120 × 0.3125 = 337.5.
            return Lerp(mode.EffectiveWashout, mode.EffectiveMaxWashout, ramped);
        }

        /// <summary>
        /// This cubic gives 0 at t = 0 and 1 at t = 1, with zero slope at the start, so washout
        /// grows slowly at small distances. Its slope, 1.5t(2 − t), is never negative across 0 to
        /// 1, so the ramp never falls back.
        /// </summary>
        private static double SoftAdaptiveRamp(double t)
        {
            return t * t * (1.5 - 0.5 * t);
        }

        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
