/*
 * Applies the configured roll, pitch and, for the yaw-pitch-roll subclass, yaw limits to a motion
 * state. Limit works on a new MotionState made from the input. Each enabled axis goes through its
 * own ActiveDownScaler with a 0.15 scaling range and the timing data, and a disabled axis has its
 * scaler Reset. The scalers are runtime state excluded from JSON. The three AxisLimit objects are
 * created with this object as owner, so any change to them raises AxisLimitingChanged.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Geometry.AxisLimiting
{
    public class AxisLimitingSettings : AxisLimitingSettingsBase, INotifyPropertyChanged
    {
        public AxisLimitingSettings()
        {
            RollLimit = new AxisLimit(this);
            FrontPitchLimit = new AxisLimit(this);
            RearPitchLimit = new AxisLimit(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public ActiveDownScaler ActiveDownScalerRoll { get; } = new ActiveDownScaler();

        [JsonIgnore]
        public ActiveDownScaler ActiveDownScalerPitch { get; } = new ActiveDownScaler();

        [JsonIgnore]
        public ActiveDownScaler ActiveDownScalerYaw { get; } = new ActiveDownScaler();

        public AxisLimit RollLimit { get; }

        public AxisLimit FrontPitchLimit { get; }

        public AxisLimit RearPitchLimit { get; }

        public IMotionState Limit(IMotionState state, ITimeData timeData)
        {
            MotionState limitedState = new MotionState(state);
            double scalingRange = 0.15;

            if (RollLimit.Enabled)
            {
                limitedState.RollDegrees = ActiveDownScalerRoll.ScaleMe(limitedState.RollDegrees, RollLimit.Limit, timeData, scalingRange);
            }
            else
            {
                ActiveDownScalerRoll.Reset();
            }

            // Positive pitch uses the front limit; if only the rear limit is enabled, the rear
            // value times 100 is used instead. Pitch of exactly 0 enters neither block, so the
            // pitch scaler is neither used nor reset.
            if (limitedState.PitchDegrees > 0)
            {
                if (FrontPitchLimit.Enabled)
                {
                    limitedState.PitchDegrees = ActiveDownScalerPitch.ScaleMe(limitedState.PitchDegrees, FrontPitchLimit.Limit, timeData, scalingRange);
                }
                else if (RearPitchLimit.Enabled)
                {
                    limitedState.PitchDegrees = ActiveDownScalerPitch.ScaleMe(limitedState.PitchDegrees, RearPitchLimit.Limit * 100.0, timeData, scalingRange);
                }
                else
                {
                    ActiveDownScalerPitch.Reset();
                }
            }

            // This test reads the pitch after the block above has run. The same pitch scaler
            // serves both signs, so its state carries over when pitch changes sign. Negative pitch
            // follows the same rules with front and rear swapped.
            if (limitedState.PitchDegrees < 0)
            {
                if (RearPitchLimit.Enabled)
                {
                    limitedState.PitchDegrees = ActiveDownScalerPitch.ScaleMe(limitedState.PitchDegrees, RearPitchLimit.Limit, timeData, scalingRange);
                }
                else if (FrontPitchLimit.Enabled)
                {
                    limitedState.PitchDegrees = ActiveDownScalerPitch.ScaleMe(limitedState.PitchDegrees, FrontPitchLimit.Limit * 100.0, timeData, scalingRange);
                }
                else
                {
                    ActiveDownScalerPitch.Reset();
                }
            }

            // Only the subclass has a yaw limit; for the base class, yaw is returned as given and
            // the yaw scaler is never reset.
            if (this is AxisLimitingSettingsYawPitchRoll yawPitchRoll)
            {
                if (yawPitchRoll.YawLimit.Enabled)
                {
                    limitedState.YawDegrees = ActiveDownScalerYaw.ScaleMe(limitedState.YawDegrees, yawPitchRoll.YawLimit.Limit, timeData, scalingRange);
                }
                else
                {
                    ActiveDownScalerYaw.Reset();
                }
            }

            return limitedState;
        }
    }
}
