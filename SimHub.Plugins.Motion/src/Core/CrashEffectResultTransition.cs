/*
 * Runs motion protection over both halves of a GroupedMotionState, each with its own
 * MotionProtectionController. Protection is triggered on both controllers at once, for all axes,
 * for one axis or with a forced stall duration. DoTransition then feeds each half through its
 * controller every frame and returns a new group with the context copied across. A shared speed
 * multiplier is pushed into both controllers, and debug states from each controller are mirrored
 * into observable collections for display. The fields are protected and assignable so a subclass
 * can swap in differently configured controllers.
 */
using System.Collections.ObjectModel;
using System.Linq;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Transitions;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Core
{
    public class CrashEffectResultTransition
    {
        /// <summary>
        /// A subclass constructor may replace these, as SwitchEffectResultTransition does; anything
        /// set on them before that is lost.
        /// </summary>
        protected MotionProtectionController primarymotionStateTransition = new MotionProtectionController();
        protected MotionProtectionController secondaryMotionStateTransition = new MotionProtectionController();

        public ObservableCollection<AxisProtectionStateUI> PrimaryUIState { get; } = new ObservableCollection<AxisProtectionStateUI>();
        public ObservableCollection<AxisProtectionStateUI> SecondaryUIState { get; } = new ObservableCollection<AxisProtectionStateUI>();

        /// <summary>
        /// The collection properties are get-only, so the same collection objects stay bound and
        /// only their contents are refreshed.
        /// </summary>
        public void UpdateUIData()
        {
            _ = PrimaryUIState;
            FillState(PrimaryUIState, primarymotionStateTransition.GetDebugStates());
            FillState(SecondaryUIState, secondaryMotionStateTransition.GetDebugStates());
        }

        private static void FillState(ObservableCollection<AxisProtectionStateUI> target, System.Collections.Generic.List<AxisProtectionStateUI> source)
        {
            // SetSize receives the source count and a factory for new items. Each existing item
            // then has its fields overwritten in place rather than being replaced.
            target.SetSize(source.Count, () => new AxisProtectionStateUI());
            for (int i = 0; i < source.Count; i++)
            {
                target[i].Current = source[i].Current;
                target[i].Velocity = source[i].Velocity;
                target[i].Phase = source[i].Phase;
                target[i].ProtectionTimer = source[i].ProtectionTimer;
                target[i].StallRemaining = source[i].StallRemaining;
                target[i].StallTotalSec = source[i].StallTotalSec;
                target[i].RecoveryTimer = source[i].RecoveryTimer;
                target[i].MotionAxis = source[i].MotionAxis;
                target[i].ExitTimer = source[i].ExitTimer;
                target[i].LiveAccumulator = source[i].LiveAccumulator;
            }
        }

        /// <summary>
        /// Continuous-yaw flags are read from and written to the primary controller only; the
        /// secondary controller is not touched.
        /// </summary>
        public bool IsContinuousYaw
        {
            get => primarymotionStateTransition.IsContinousYaw;
            set => primarymotionStateTransition.IsContinousYaw = value;
        }

        public bool IsContinuousExtraYaw
        {
            get => primarymotionStateTransition.IsContinousExtraYaw;
            set => primarymotionStateTransition.IsContinousExtraYaw = value;
        }

        /// <summary>
        /// True while either controller is active.
        /// </summary>
        public bool InTransition => primarymotionStateTransition.Active || secondaryMotionStateTransition.Active;

        /// <summary>
        /// Reports the less advanced controller: progresses of 0.3 and 0.9 give 0.3.
        /// </summary>
        public double TransitionProgress => System.Math.Min(primarymotionStateTransition.Progress, secondaryMotionStateTransition.Progress);
        /// <summary>
        /// Set only through SetMultiplier, which also pushes the same value into both controllers'
        /// SpeedMultiplier.
        /// </summary>
        public double Multiplier { get; private set; }

        public virtual void TriggerProtection(Contracts.ITimeData time)
        {
            primarymotionStateTransition.TriggerProtection(time);
            secondaryMotionStateTransition.TriggerProtection(time);
        }
        public virtual void TriggerProtection(Contracts.ITimeData time, MotionAxis motionAxis)
        {
            primarymotionStateTransition.TriggerProtection(time, motionAxis);
            secondaryMotionStateTransition.TriggerProtection(time, motionAxis);
        }

        internal GroupedMotionState DoTransition(ITimeData timeData, GroupedMotionState effectResult)
        {
            var result1 = primarymotionStateTransition.Update(effectResult.PrimaryState, timeData);
            var result2 = secondaryMotionStateTransition.Update(effectResult.SecondaryState, timeData);

            return new GroupedMotionState()
            {
                PrimaryState = (Models.MotionState)result1,
                SecondaryState = (Models.MotionState)result2,
                StateKind = effectResult.StateKind,
                Phase = effectResult.Phase,
                IsSimulatedState = effectResult.IsSimulatedState,
                UsePhysicalCor = effectResult.UsePhysicalCor,
            };
        }

        internal void SetMultiplier(double multiplier)
        {
            Multiplier = multiplier;
            primarymotionStateTransition.SpeedMultiplier = multiplier;
            secondaryMotionStateTransition.SpeedMultiplier = multiplier;
        }

        public void Reset()
        {
            primarymotionStateTransition.Reset();
            secondaryMotionStateTransition.Reset();
        }
        /// <summary>
        /// Triggers protection on both controllers, passing forcedStallDurationMs through to each.
        /// </summary>
        internal void StartTransition(ITimeData timeData,
            int delay,
            int forcedStallDurationMs = 0,
            bool canBeOverridden = false)
        {
            primarymotionStateTransition.TriggerProtection(timeData, forcedStallDurationMs);
            secondaryMotionStateTransition.TriggerProtection(timeData, forcedStallDurationMs);
        }
    }
}
