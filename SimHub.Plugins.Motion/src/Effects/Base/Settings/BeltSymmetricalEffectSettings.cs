using SimHub.Plugins.Motion.Contracts;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents configuration settings for a symmetrical belt-driven motion effect within the Motion framework.
    /// </summary>
    /// <remarks>Use this class to customize how symmetrical belt-driven motion effects behave, including
    /// negative torque control and other effect-specific parameters. This type implements change notification via
    /// INotifyPropertyChanged, making it suitable for data binding scenarios.
    /// </remarks>
    public class BeltSymmetricalEffectSettings : BeltEffectSettings, ISmoothingEffectSettings, INotifyPropertyChanged, IMotionEffectSettings, ICorrectionCurve, ISoftLimitSettings, IEffectLimiter, INegativeTorqueSettings, IDynamicRangeCompressionSettings, ISimpleRangeSettings
    {
        public BeltSymmetricalEffectSettings()
        {
            // The same scaling defaults are already set by the BeltEffectSettings constructor,
            // which runs first; setting them again here keeps them even if the base defaults
            // change.
            ScalingRange.Input = 15;
            ScalingRange.Output = 100;
        }

        /// <summary>
        /// Default of 5 means a negative input keeps 5% of its size in Limited mode, so -40 becomes
        /// -2.
        /// </summary>
        private double _negativeTorqueLimitPercentNegative = 5d;
        /// <summary>
        /// Percentage applied only to negative source values when NegativeTorqueMode is Limited;
        /// other modes ignore it.
        /// </summary>
        public double NegativeTorqueLimitPercent
        {
            get => _negativeTorqueLimitPercentNegative;
            set
            {
                if (_negativeTorqueLimitPercentNegative == value) return;

                _negativeTorqueLimitPercentNegative = value;

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Limited is the default mode, so new settings damp negative torque rather than pass it
        /// through or drop it.
        /// </summary>
        private NegativeTorqueMode _negativeTorqueMode = NegativeTorqueMode.Limited;
        public NegativeTorqueMode NegativeTorqueMode
        {
            get => _negativeTorqueMode;
            set
            {
                if (_negativeTorqueMode == value) return;

                _negativeTorqueMode = value;

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Not saved to JSON; derived types override this to hide the negative torque options in
        /// the user interface.
        /// </summary>
        [JsonIgnore]
        public virtual bool ShowNegativeTorque => true;
    }
}
