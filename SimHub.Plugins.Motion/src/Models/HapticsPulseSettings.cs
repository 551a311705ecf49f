/*
 * Produces short pulses of a fixed height on the corner and side values of a motion state, as a
 * timed automatic motion whose settings are in milliseconds. SetState writes PulseHeight into six
 * state fields during the first PulseDuration of every period of PulseDuration plus PulseSpacing,
 * and leaves them alone otherwise. GetDuration reports the length of PulseRepetitions periods, or
 * 0 when disabled. As with the other settings, each real property change is forwarded to the
 * owning AutoMotionStateSettings through the self-subscribed PropertyChanged handler.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Models
{
    public class HapticsPulseSettings : INotifyPropertyChanged, IAutoMotion
    {
        public bool Sequential { get => sequential; set { if (sequential == value) return; sequential = value; NotifyPropertyChanged(); } }
        private bool sequential = true;
        private bool enabled;
        private double pulseDuration = 20;
        private double pulseSpacing = 1000;
        private int pulseRepetitions = 3;
        /// <summary>
        /// The height is written into the fields whose names end in Mm.
        /// </summary>
        private double pulseHeight = 1.5;
        private AutoMotionStateSettings autoMotionStateSettings;

        public HapticsPulseSettings()
        {
            this.PropertyChanged += AutoMotionStateAxisSettings_PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void AutoMotionStateAxisSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.AutoMotionStateSettings?.SettingsChanged();
        }

        public double GetDuration()
        {
            if (!Enabled)
            {
                return 0;
            }
            // Settings are in milliseconds, the result is in seconds: the defaults give (20 + 1000) * 3 / 1000 = 3.06.
            return (PulseDuration + PulseSpacing) * PulseRepetitions / 1000;
        }

        public void SetState(double time, MotionState res, Simhub.Plugins.Motion.Settings.MotionDevice device)
        {
            // Time is in seconds, matching GetDuration. With the defaults the period is 1.02 and
            // the pulse 0.02, so time 1.03 gives 1.03 % 1.02 = 0.01 and the pulse is on, while
            // time 0.5 leaves the state as it was. PulseRepetitions is not checked here; it only
            // enters GetDuration. A zero period makes the remainder NaN, the comparison false and
            // nothing is written.
            if (time % ((PulseDuration + PulseSpacing) / 1000) < PulseDuration / 1000)
            {
                res.CornerFrontLeftMm = PulseHeight;
                res.CornerRearLeftMm = PulseHeight;
                res.CornerFrontRightMm = PulseHeight;
                res.CornerRearRightMm = PulseHeight;
                res.SideLeftMm = PulseHeight;
                res.SideRightMm = PulseHeight;
            }
        }

        public bool Enabled { get => enabled; set { if (enabled == value) return; enabled = value; NotifyPropertyChanged(); } }
        public double PulseDuration { get => pulseDuration; set { if (pulseDuration == value) return; pulseDuration = value; NotifyPropertyChanged(); } }
        public double PulseSpacing { get => pulseSpacing; set { if (pulseSpacing == value) return; pulseSpacing = value; NotifyPropertyChanged(); } }
        [JsonConverter(typeof(DoubleToIntConverterRound))]
        public int PulseRepetitions { get => pulseRepetitions; set { if (pulseRepetitions == value) return; pulseRepetitions = value; NotifyPropertyChanged(); } }
        public double PulseHeight { get => pulseHeight; set { if (pulseHeight == value) return; pulseHeight = value; NotifyPropertyChanged(); } }

        [JsonIgnore]
        public AutoMotionStateSettings AutoMotionStateSettings { get => autoMotionStateSettings; set { if (Equals(autoMotionStateSettings, value)) return; autoMotionStateSettings = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// A new array is built on every read.
        /// </summary>
        public MotionAxis[] Axis => new[] { MotionAxis.CornerFrontLeftMm, MotionAxis.CornerFrontRightMm, MotionAxis.CornerRearLeftMm, MotionAxis.CornerRearRightMm };
    }
}
