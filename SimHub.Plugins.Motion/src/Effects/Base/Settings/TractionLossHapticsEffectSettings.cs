/*
 * Traction-loss haptics settings: output range, sensitivity, side focus, signal grain, speed boost
 * and a correction curve. The constructor gives the curve's gamma filter a gamma of 0.5 and a
 * threshold of 10. Filter and PostProcessingEnabled are obsolete names that read and write the
 * same curve. Because it implements ISpeedBoostSettings, GetBoost works on these settings in the
 * same way as on the pulse settings.
 */
using PropertyChanged;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.PostProcessing;
using System;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class TractionLossHapticsEffectSettings : MotionEffectSettingsBase, ICorrectionCurve, ISpeedBoostSettings
    {
        public CorrectionCurve CorrectionCurve { get; } = new CorrectionCurve();

        /// <summary>
        /// Runs after the CorrectionCurve initializer, so these gamma defaults replace the curve's
        /// own defaults.
        /// </summary>
        public TractionLossHapticsEffectSettings()
        {
            this.CorrectionCurve.GammaFilter.GammaValue = 0.5;
            this.CorrectionCurve.GammaFilter.Threshold = 10;
        }

		[Obsolete]
        public GammaFilter Filter => this.CorrectionCurve.GammaFilter;
		[Obsolete]
        public bool PostProcessingEnabled
        {
            get => this.CorrectionCurve.IsEnabled;
            set
            {
                // Compares before writing, so setting the same state raises no notification.
                if (this.PostProcessingEnabled == value)
                    return;

                this.CorrectionCurve.IsEnabled = value;
                NotifyPropertyChanged("PostProcessingEnabled");
            }
        }

        private double _maxOutputRange = 2;
        public double MaxOutputRange { get => _maxOutputRange; set { if (_maxOutputRange == value) return; _maxOutputRange = value; NotifyPropertyChanged("MaxOutputRange"); } }

        private double _sensitivity = 75;
        public double Sensitivity { get => _sensitivity; set { if (_sensitivity == value) return; _sensitivity = value; NotifyPropertyChanged("Sensitivity"); } }

        /// <summary>
        /// The field is named _side but backs SideFocus; the notification uses the property name,
        /// which is the one bindings listen to.
        /// </summary>
        private double _side = 50;
        public double SideFocus { get => _side; set { if (_side == value) return; _side = value; NotifyPropertyChanged("SideFocus"); } }

        private double _signalGrain = 20;
        public double SignalGrain { get => _signalGrain; set { if (_signalGrain == value) return; _signalGrain = value; NotifyPropertyChanged("SignalGrain"); } }

        private double boostValue = 50;
        public double BoostValue { get => boostValue; set { if (boostValue == value) return; boostValue = value; NotifyPropertyChanged("BoostValue"); } }

        private double boostSpeed = 70;
        public double BoostSpeed { get => boostSpeed; set { if (boostSpeed == value) return; boostSpeed = value; NotifyPropertyChanged("BoostSpeed"); } }

        /// <summary>
        /// Same boost defaults as SimplePulseEffectSettingsWithSpeedBoost: off, value 50, speed 70.
        /// </summary>
        private bool enableSpeedBoost = false;
        public bool EnableSpeedBoost { get => enableSpeedBoost; set { if (enableSpeedBoost == value) return; enableSpeedBoost = value; NotifyPropertyChanged("EnableSpeedBoost"); } }
    }
}
