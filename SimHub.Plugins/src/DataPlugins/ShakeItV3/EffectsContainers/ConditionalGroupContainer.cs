/*
 * Defines groups that pass their children's output only under a driving condition: surge
 * acceleration, throttle, brake or surge deceleration. Each subclass recomputes an active flag
 * from the new telemetry in ProcessEffects before the group's normal processing runs. GetGain
 * multiplies the group gain by 1 or 0 from that flag, so the gain reflects the last processed
 * frame. Children are still processed while the condition is off; only the gain drops to zero.
 */
using System.Runtime.CompilerServices;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Controls;


namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// Shared base that marks a group as conditional and, unlike a plain group, does not use its
    /// description as the title.
    /// </summary>
    public abstract class ConditionalGroupContainer : GroupContainer
    {
        [JsonIgnore]
        public override bool UseDescriptionAsTitle => false;

        [JsonIgnore]
        public override bool IsConditionalGroup => true;
    }
    [ShakeItContainerMetadata(80,
    "When accelerating (surge input)",
    "Activate only effects when accelerating (surge input)",
    "Conditional groups")]
    public class AcceleratingGroupContainer : ConditionalGroupContainer
    {
        bool active;

        public override void ProcessEffects(GameData data, CalibratedFeedbackData calibratedFeedback, bool parentEnabled)
        {
            // Negative surge counts as accelerating; missing data gives 0 and leaves the group
            // inactive.
            active = (data?.NewData?.AccelerationSurge ?? 0) < 0;
            base.ProcessEffects(data, calibratedFeedback, parentEnabled);
        }

        public override double GetGain() => base.GetGain() * (active ? 1 : 0);
    }
    [ShakeItContainerMetadata(80,
    "When accelerating (throttle input)",
    "Activate only effects when accelerating (throttle input)",
    "Conditional groups")]
    public class ThrottlePressedGroupContainer : ConditionalGroupContainer
    {
        bool active;

        public override void ProcessEffects(GameData data, CalibratedFeedbackData calibratedFeedback, bool parentEnabled)
        {
            // A throttle of 1 or less, or missing data, keeps the group off.
            active = (data?.NewData?.Throttle ?? 0) > 1;
            base.ProcessEffects(data, calibratedFeedback, parentEnabled);
        }

        public override double GetGain() => base.GetGain() * (active ? 1 : 0);
    }
    [ShakeItContainerMetadata(80,
    "When braking (brake input)",
    "Activate only effects when braking (brake input)",
    "Conditional groups")]
    public class BrakePressedGroupContainer : ConditionalGroupContainer
    {
        bool active;

        public override void ProcessEffects(GameData data, CalibratedFeedbackData calibratedFeedback, bool parentEnabled)
        {
            // Same rule as the throttle group, applied to the brake input.
            active = (data?.NewData?.Brake ?? 0) > 1;
            base.ProcessEffects(data, calibratedFeedback, parentEnabled);
        }

        public override double GetGain() => base.GetGain() * (active ? 1 : 0);
    }

    [ShakeItContainerMetadata(80,
    "When decelerating (surge input)",
    "Activate only effects when decelerating (surge input)",
    "Conditional groups")]
    public class DeceleratingGroupContainer : ConditionalGroupContainer
    {
        bool active;

        public override void ProcessEffects(GameData data, CalibratedFeedbackData calibratedFeedback, bool parentEnabled)
        {
            // Positive surge counts as decelerating, the mirror of AcceleratingGroupContainer;
            // zero surge activates neither group.
            active = (data?.NewData?.AccelerationSurge ?? 0) > 0;
            base.ProcessEffects(data, calibratedFeedback, parentEnabled);
        }

        public override double GetGain() => base.GetGain() * (active ? 1 : 0);
    }

}
