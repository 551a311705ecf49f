/*
 * Holds one settings object per motion axis, plus a haptics pulse entry, for a single motion
 * target, and turns a playback position into a combined motion state. The constructor gives each
 * child a back-reference to this container. SettingsChanged stamps LastChange and raises
 * OnSettingsChanged. GetAllAnimations narrows the children to those whose axes the device reports
 * as inputs for this target, and GetTotalTime, IsSoloEnabled and SetState all work from that
 * filtered list. In SetState, non-sequential animations loop independently and are added together,
 * while sequential ones play one after another in array order, repeating every total time.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Contracts;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Models
{
    public class AutoMotionStateSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Each child is built with its axis and a flag, and only the belt tensioner entries pass
        /// true; ExtraBeltLeftRightSettings is given both the left and the right tensioner axes.
        /// </summary>
        public AutoMotionStateAxisSettings RollSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.RollDegrees, false);
        public AutoMotionStateAxisSettings PitchSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.PitchDegrees, false);
        public AutoMotionStateAxisSettings HeaveSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.HeaveMm, false);
        public AutoMotionStateAxisSettings ExtraHeaveSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.ExtraHeaveMm, false);
        public AutoMotionStateAxisSettings PrimarySurgeSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.SurgeMm, false);
        public AutoMotionStateAxisSettings PrimarySwaySettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.SwayMm, false);
        public AutoMotionStateAxisSettings PrimaryYawSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.YawDegrees, false);
        public AutoMotionStateAxisSettings SurgeSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.ExtraSurgeMm, false);
        public AutoMotionStateAxisSettings SecondarySurgeSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.ExtraSurgeSecondaryMm, false);
        public AutoMotionStateAxisSettings SwaySettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.ExtraSwayMm, false);
        public AutoMotionStateAxisSettings ExtraTLSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.ExtraTLDegrees, false);
        public AutoMotionStateAxisSettings ExtraTLFrontSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.ExtraTLFrontMm, false);
        public AutoMotionStateAxisSettings ExtraTLRearSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.ExtraTLRearMm, false);
        public AutoMotionStateAxisSettings ExtraBeltLeftSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.ExtraBeltTensionerLeftPercent, true);
        public AutoMotionStateAxisSettings ExtraBeltRightSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.ExtraBeltTensionerRightPercent, true);
        public AutoMotionStateAxisSettings ExtraBeltLeftRightSettings { get; } = new AutoMotionStateAxisSettings(new[] { MotionAxis.ExtraBeltTensionerLeftPercent, MotionAxis.ExtraBeltTensionerRightPercent }, true);
        public AutoMotionStateAxisSettings ExtraBeltCenterSettings { get; } = new AutoMotionStateAxisSettings(MotionAxis.ExtraBeltTensionerCenterPercent, true);
        public HapticsPulseSettings HapticsPulseSettings { get; } = new HapticsPulseSettings();

        /// <summary>
        /// Every child, HapticsPulseSettings included, gets this instance as its owner before
        /// MotionTarget is stored; a new child property needs the same assignment here to get the
        /// back-reference.
        /// </summary>
        public AutoMotionStateSettings(MotionTarget motionTarget)
        {
            RollSettings.AutoMotionStateSettings = this;
            PitchSettings.AutoMotionStateSettings = this;
            HeaveSettings.AutoMotionStateSettings = this;
            SurgeSettings.AutoMotionStateSettings = this;
            ExtraTLSettings.AutoMotionStateSettings = this;
            ExtraTLFrontSettings.AutoMotionStateSettings = this;
            ExtraTLRearSettings.AutoMotionStateSettings = this;
            ExtraBeltLeftSettings.AutoMotionStateSettings = this;
            ExtraBeltRightSettings.AutoMotionStateSettings = this;
            ExtraBeltCenterSettings.AutoMotionStateSettings = this;
            ExtraBeltLeftRightSettings.AutoMotionStateSettings = this;
            HapticsPulseSettings.AutoMotionStateSettings = this;
            SecondarySurgeSettings.AutoMotionStateSettings = this;
            ExtraHeaveSettings.AutoMotionStateSettings = this;
            PrimarySurgeSettings.AutoMotionStateSettings = this;
            PrimarySwaySettings.AutoMotionStateSettings = this;
            PrimaryYawSettings.AutoMotionStateSettings = this;
            SwaySettings.AutoMotionStateSettings = this;

            MotionTarget = motionTarget;
        }

        /// <summary>
        /// True only when exactly one sequential, enabled animation with positive duration is
        /// available on the device and it is the same object as motion. Example: with Roll at 4 and
        /// Pitch at 0 both sequential and enabled, Roll is solo because Pitch's zero duration drops
        /// it from the list.
        /// </summary>
        public bool IsSoloEnabled(IAutoMotion motion, MotionDevice device)
        {
            var enabledAnimations = GetAllAnimations(device)
                .Where(m => m.Sequential && m.Enabled && m.GetDuration() > 0).ToList();

            return enabledAnimations.Count == 1 && enabledAnimations[0] == motion;
        }

        public event EventHandler OnSettingsChanged;

        public DateTime LastChange
        {
            get;
            // Assigning the same instant returns early, so PropertyChanged fires only when the
            // value really changes.
            private set
            {
                if (DateTime.Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LastChange)));
            }
        }

        public MotionTarget MotionTarget { get; }

        /// <summary>
        /// LastChange is updated, raising PropertyChanged, before OnSettingsChanged fires, so
        /// handlers of the latter already see the new timestamp.
        /// </summary>
        public void SettingsChanged()
        {
            LastChange = DateTime.UtcNow;
            OnSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Length of one sequential cycle: the summed durations of the enabled sequential
        /// animations available on the device; unlike IsSoloEnabled, zero-duration entries are not
        /// filtered out and simply add nothing.
        /// </summary>
        internal double GetTotalTime(MotionDevice device) => GetAllAnimations(device)
            .Where(i => i.Sequential && i.Enabled).Sum(i => i.GetDuration());

        private IAutoMotion[] GetAllAnimations(MotionDevice device)
        {
            // A null axis list from the aggregator becomes empty, which leaves no animations, so
            // total time is 0 and SetState adds nothing.
            var availableMotionAxis = device.GeometryAggregator.GetInputMotionAxis(MotionTarget, true, true)?.ToList() ?? [];

            // This array order is the playback order of sequential animations, so reordering it
            // changes which animation runs at a given position.
            return new IAutoMotion[]
                {
                    RollSettings, PitchSettings, HeaveSettings, SurgeSettings, SwaySettings, ExtraHeaveSettings,
                    SecondarySurgeSettings, PrimarySurgeSettings, PrimarySwaySettings, PrimaryYawSettings,
                    ExtraTLSettings, ExtraTLFrontSettings, ExtraTLRearSettings,
                    ExtraBeltLeftSettings, ExtraBeltRightSettings, ExtraBeltLeftRightSettings,
                    ExtraBeltCenterSettings, HapticsPulseSettings
                }
                .Where(i => availableMotionAxis.ContainsAny(i.Axis)).ToArray();
        }

        internal void SetState(MotionState res, double position, MotionDevice device)
        {
            double totalTime = GetTotalTime(device);
            double totalTimeTemp = totalTime;
            double pos = position;
            // Sequential playback repeats every totalTime, so the position is wrapped into one
            // cycle; with no sequential time it is left as is and the sequential block below is
            // skipped.
            if (totalTime > 0) pos %= totalTime;

            IAutoMotion autoMotionInRunning = null;
            // Non-sequential animations each loop on their own duration using the unwrapped
            // position; entries with zero or negative duration are skipped so no modulo by zero is
            // taken.
            var thingsToDo = GetAllAnimations(device).Where(i => !i.Sequential && i.Enabled).Reverse();
            foreach (var motion in thingsToDo)
            {
                var motionTime = motion.GetDuration();
                if (motionTime <= 0) continue;
                double pos2 = position % motionTime;
                MotionState moRes = new MotionState();
                motion.SetState(pos2, moRes, device);
                res = (MotionState)res.Add(moRes);
            }

            if (totalTimeTemp > 0)
            {
                // Walking the sequential list backwards and subtracting durations finds the start
                // offset of the animation that covers pos. Example: durations A=2, B=3, C=5 give
                // totalTime 10, and position 13 wraps to 3; after C the offset is 5, which is
                // above 3, and after B it is 2, which is at most 3, so B runs at local time 3−2=1.
                foreach (var motion in GetAllAnimations(device).Where(i => i.Sequential && i.Enabled).Reverse())
                {
                    totalTimeTemp -= motion.GetDuration();

                    if (totalTimeTemp <= pos)
                    {
                        autoMotionInRunning = motion;
                        break;
                    }
                }

                // Stays null when no step's offset fell to pos or below, and then nothing
                // sequential is added.
                if (autoMotionInRunning != null)
                {
                    MotionState moRes = new MotionState();
                    autoMotionInRunning?.SetState(pos - totalTimeTemp, moRes, device);
                    res = (MotionState)res.Add(moRes);
                }
            }
        }

        /// <summary>
        /// NonSerialized on the event's backing field keeps its subscribers out of any
        /// serialization of this object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }

}
