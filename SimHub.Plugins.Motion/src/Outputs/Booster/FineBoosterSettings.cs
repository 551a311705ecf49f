/*
 * Holds the user-editable tuning values for the fine motion booster and raises PropertyChanged
 * only when a value actually changes, so bound UI refreshes without redundant events. SetSettings
 * copies the values onto a FineMotionAssist, converting Gain from a percentage to a factor on the
 * way. The increment and decrement helpers step Gain by one inside 0 to 300.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MathNet.Numerics;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.Booster
{
    public class FineBoosterSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Keeps the event's backing field out of binary serialization, so subscribers are not
        /// serialized along with the settings.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool isEnabled;

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                // Exact double comparison: re-assigning the same value raises no notification.
                // Every setter below follows the same pattern.
                if (isEnabled == value)
                {
                    return;
                }

                isEnabled = value;
                OnPropertyChanged();
            }
        }

        private double smallMovementBoost = 3.0;

        public double SmallMovementBoost
        {
            get => smallMovementBoost;
            set
            {
                if (smallMovementBoost == value)
                {
                    return;
                }

                smallMovementBoost = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This default of 500 replaces the assist's own default of 50 once SetSettings runs.
        /// </summary>
        private double maximumBoostedVelocity = 500;

        public double MaximumBoostedVelocity
        {
            get => maximumBoostedVelocity;
            set
            {
                if (maximumBoostedVelocity == value)
                {
                    return;
                }

                maximumBoostedVelocity = value;
                OnPropertyChanged();
            }
        }

        private double returnSpeedScale = 1.5;

        public double ReturnSpeedScale
        {
            get => returnSpeedScale;
            set
            {
                if (returnSpeedScale == value)
                {
                    return;
                }

                returnSpeedScale = value;
                OnPropertyChanged();
            }
        }

        private double allowedDriftFactor = 2;

        public double AllowedDriftFactor
        {
            get => allowedDriftFactor;
            set
            {
                if (allowedDriftFactor == value)
                {
                    return;
                }

                allowedDriftFactor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as a percentage: 100 becomes a factor of 1 in the assist, whose output is target
        /// + (smoothed - target) * factor, so 0 returns the raw target and 150 amplifies the
        /// difference by 1.5.
        /// </summary>
        private double gain = 100;

        public double Gain
        {
            get => gain;
            set
            {
                if (gain == value)
                {
                    return;
                }

                gain = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Values reach the booster only when this is called; changing a property here does not
        /// touch an existing booster by itself.
        /// </summary>
        public void SetSettings(FineMotionAssist booster)
        {
            booster.SmallMovementBoost = SmallMovementBoost;
            booster.MaximumBoostedVelocity = MaximumBoostedVelocity;
            booster.ReturnSpeedScale = ReturnSpeedScale;
            booster.AllowedDriftFactor = AllowedDriftFactor;
            booster.Gain = Gain / 100;
            // Update clamps its measured interval to this value, so a 0.5 s stall is computed as
            // 0.1 s of motion.
            booster.MaxDeltaTime = 0.1; // A tick shouldn't take longer than 100ms
        }

        internal void DecrementGain()
        {
            // At 0 the clamp yields 0 again, so the setter sees no change and raises no event; the
            // same holds at 300 for IncrementGain.
            Gain = (Gain - 1).Clamp(0, 300);
        }
        internal void IncrementGain()
        {
            Gain = (Gain + 1).Clamp(0, 300);
        }
    }
}
