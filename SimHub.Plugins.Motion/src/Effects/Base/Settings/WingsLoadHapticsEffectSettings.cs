using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.PostProcessing;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    /// <summary>
    /// Represents settings for the Wings Load Haptics effect, including correction curve configuration, post processing, and speed boost options.
    /// </summary>
    /// <remarks>Use this class to configure how the Wings Load Haptics effect is rendered, adjust its intensity and sensitivity, and enable dynamic features such as speed-based boosting. All properties raise change notifications to support data binding scenarios in UI applications.</remarks>
    public class WingsLoadHapticsEffectSettings : MotionEffectSettingsBase, ICorrectionCurve, INotifyPropertyChanged, ISpeedBoostSettings
    {
        /// <summary>
        /// Read-only instance, so callers change its contents in place and never replace the
        /// object.
        /// </summary>
        public CorrectionCurve CorrectionCurve { get; } = new CorrectionCurve();

        /// <summary>
        /// Kept for older saved settings and bindings; it reads from CorrectionCurve.
        /// </summary>
        [System.Obsolete]
        public GammaFilter Filter => CorrectionCurve.GammaFilter;

        [System.Obsolete]
        public bool PostProcessingEnabled
        {
            get => CorrectionCurve.IsEnabled;
            set
            {
                // Compares through the getter, so a value equal to CorrectionCurve.IsEnabled
                // raises no notification.
                if (PostProcessingEnabled == value) return;

                CorrectionCurve.IsEnabled = value;

                NotifyPropertyChanged();
            }
        }

        public WingsLoadHapticsEffectSettings()
        {
            // This effect starts with a gamma of 1.5 on its correction curve instead of the
            // GammaFilter default.
            CorrectionCurve.GammaFilter.GammaValue = 1.5;
        }

        /// <summary>
        /// A separate field from any range in the base class; its default is 1.5.
        /// </summary>
        private double _maxOutputRange = 1.5d;
        public double MaxOutputRange
        {
            get => _maxOutputRange;
            set
            {
                if (_maxOutputRange == value) return;

                _maxOutputRange = value;

                NotifyPropertyChanged();
            }
        }

        private double _sensitivity = 50d;
        public double Sensitivity
        {
            get => _sensitivity;
            set
            {
                if (_sensitivity == value) return;

                _sensitivity = value;

                NotifyPropertyChanged();
            }
        }

        private double _signalGrain = 20d;
        public double SignalGrain
        {
            get => _signalGrain;
            set
            {
                if (_signalGrain == value) return;

                _signalGrain = value;

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// BoostValue and BoostSpeed default to 50 and 70 and only matter when EnableSpeedBoost is
        /// true, which it is not by default.
        /// </summary>
        private double _boostValue = 50;
        public double BoostValue
        {
            get => _boostValue;
            set
            {
                if (_boostValue == value) return;

                _boostValue = value;

                NotifyPropertyChanged();
            }
        }

        private double _boostSpeed = 70;
        public double BoostSpeed
        {
            get => _boostSpeed;
            set
            {
                if (_boostSpeed == value) return;

                _boostSpeed = value;

                NotifyPropertyChanged();
            }
        }

        private bool _enableSpeedBoost = false;
        /// <summary>
        /// Gets or sets a value indicating whether speed boost (optional) is enabled.
        /// </summary>
        /// <remarks>Setting this property to a new value that differs from the current value raises a change notification.
        /// Use this property to control whether speed boost functionality is active.</remarks>
        public bool EnableSpeedBoost
        {
            get => _enableSpeedBoost;
            set
            {
                if (_enableSpeedBoost == value) return;

                _enableSpeedBoost = value;

                NotifyPropertyChanged();
            }
        }
    }
}
