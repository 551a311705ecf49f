/*
 * Moves one or more motion axes through a repeating stroke that eases from zero up to a share of
 * each axis's maximum and back, as one timed automatic motion. Setters raise PropertyChanged only
 * when the value really changes. The constructor subscribes the object to its own event, so each
 * change is forwarded to the owning AutoMotionStateSettings through SettingsChanged once that
 * owner is assigned. GetDuration reports the total time of all cycles plus the pause. SetState
 * turns elapsed time into a cycle index and a position within that cycle, then PositiveCycle or
 * AlternativeCycle writes every listed axis into the given MotionState.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Transitions;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Models
{
    public partial class AutoMotionStateAxisSettings : INotifyPropertyChanged, IAutoMotion
    {
        private AutoMotionStateSettings autoMotionStateSettings;
        public bool Sequential { get => sequential; set { if (sequential == value) return; sequential = value; NotifyPropertyChanged(); } }

        private bool sequential = true;
        private bool enabled;
        /// <summary>
        /// Defaults are half of the axis maximum, a cycle length of 5 and a single cycle.
        /// </summary>
        private double percentToUse = 50;
        private double duration = 5;
        private double pause;
        private int repeat = 1;

        public AutoMotionStateAxisSettings(MotionAxis axis, bool positiveOnly = false)
        {
            this.PropertyChanged += AutoMotionStateAxisSettings_PropertyChanged;
            Axis = new[] { axis };
            PositiveOnly = positiveOnly;
        }
        public AutoMotionStateAxisSettings(MotionAxis[] axis, bool positiveOnly = false)
        {
            this.PropertyChanged += AutoMotionStateAxisSettings_PropertyChanged;
            Axis = axis;
            PositiveOnly = positiveOnly;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Axis and PositiveOnly are fixed by the constructor and excluded from JSON, so a
        /// deserialized instance gets them only from the constructor used.
        /// </summary>
        [JsonIgnore] public MotionAxis[] Axis { get; }
        [JsonIgnore] public bool PositiveOnly { get; }

        /// <summary>
        /// A Repeat of 0 or less still counts as one cycle, so Duration is never multiplied by zero
        /// or a negative count.
        /// </summary>
        public double GetRepeat() => Math.Max(1, Repeat);

        public double GetDuration()
        {
            if (!Enabled)
            {
                return 0;
            }
            // With Duration 5, Repeat 3 and Pause 2 this gives 5 * 3 + 2 = 17. SetState writes
            // nothing during the pause, so the pause is time in which this motion leaves the state
            // untouched.
            return Duration * GetRepeat() + Pause;
        }

        private void AutoMotionStateAxisSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.AutoMotionStateSettings?.SettingsChanged();
        }

        public void SetState(double time, MotionState res, Simhub.Plugins.Motion.Settings.MotionDevice device)
        {
            var currentCycle = 0;
            // Once all cycles have elapsed the state is left as it is. With Duration 0 this test
            // is true for any time of 0 or more, so nothing is written.
            if (time >= GetRepeat() * Duration)
            {
                return;
            }
            if (GetRepeat() > 1)
            {
                // With Duration 5, Repeat 3 and time 12 this gives cycle 2. The position below is
                // then (12 - 10) / 5 = 0.4.
                currentCycle = (int)Math.Truncate(time / Duration);
            }

            // The clamp keeps the fraction within 0 to 1 even for a negative time.
            var currentPositionPercent = (time - currentCycle * Duration).Clamp(0, Duration) / Duration;

            foreach (var item in Axis)
            {
                if (!PositiveOnly)
                {
                    AlternativeCycle(device, item, res, currentCycle, currentPositionPercent, this);
                }
                else
                {
                    PositiveCycle(device, item, res, currentCycle, currentPositionPercent, this);
                }
            }
        }
        /// <summary>
        /// As PositiveCycle, with the direction alternating from one cycle to the next: even cycles
        /// go up to the amplitude, odd cycles down to its negative.
        /// </summary>
        private void AlternativeCycle(Simhub.Plugins.Motion.Settings.MotionDevice device, MotionAxis axis, MotionState res, int currentCycle, double currentPositionPercent, AutoMotionStateAxisSettings settings)
        {
            PositiveCycle(device, axis, res, currentCycle, currentPositionPercent, settings);
            // With Repeat 1 only cycle 0 runs, so the alternating mode never reaches the negative
            // side.
            if (currentCycle % 2 == 1)
            {
                res.SetAxis(axis, -res.GetAxis(axis));
            }
        }
        private void PositiveCycle(Simhub.Plugins.Motion.Settings.MotionDevice device, MotionAxis axis, MotionState res, int currentCycle, double currentPositionPercent, AutoMotionStateAxisSettings settings)
        {
            // The amplitude is the axis maximum from the device geometry for MotionTarget, scaled
            // by PercentToUse. A maximum of 100 at the default 50 gives 50. With no geometry the
            // maximum is 0.
            var max = device.GetGeometry(AutoMotionStateSettings.MotionTarget)?.GetMotionAxisMaxValue(axis) ?? 0;
            if (currentPositionPercent <= 0.5)
            {
                // The first half of the cycle maps position 0 to 0.5 onto t from 0 to 1. The
                // second half mirrors it back, so position 0.75 gives t = 0.5 and the stroke
                // returns to its start at 1.
                var t = currentPositionPercent / 0.5;
                res.SetAxis(axis, TransitionHelpers.EaseInOut(t, 0, max * settings.PercentToUse / 100));
            }
            else
            {
                var t = 1 - (currentPositionPercent - 0.5) / 0.5;
                res.SetAxis(axis, TransitionHelpers.EaseInOut(t, 0, max * settings.PercentToUse / 100));
            }
        }
        [JsonIgnore]
        public AutoMotionStateSettings AutoMotionStateSettings { get => autoMotionStateSettings; set { if (Equals(autoMotionStateSettings, value)) return; autoMotionStateSettings = value; NotifyPropertyChanged(); } }
        public bool Enabled { get => enabled; set { if (enabled == value) return; enabled = value; NotifyPropertyChanged(); } }
        public double PercentToUse { get => percentToUse; set { if (percentToUse == value) return; percentToUse = value; NotifyPropertyChanged(); } }
        public double Duration { get => duration; set { if (duration == value) return; duration = value; NotifyPropertyChanged(); } }
        public double Pause { get => pause; set { if (pause == value) return; pause = value; NotifyPropertyChanged(); } }
        [JsonConverter(typeof(DoubleToIntConverterRound))]
        public int Repeat { get => repeat; set { if (repeat == value) return; repeat = value; NotifyPropertyChanged(); } }
    }
}
