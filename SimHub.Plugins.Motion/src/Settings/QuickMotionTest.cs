/*
 * Produces a test motion state made of sine waves on pitch and roll, each with its own amplitude
 * in degrees and period in seconds, and each switched on by its own flag. GetMotionState adds the
 * frame's clamped time to a running total and evaluates the waves at that total; GetState forwards
 * to it and ignores geometry and device. Settings raise change notifications, and the two enabled
 * flags are excluded from JSON, so only limits and periods are saved.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Simhub.Plugins.Motion.Settings
{
    public class QuickMotionTest : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Running time in seconds across all GetMotionState calls; nothing here resets it.
        /// </summary>
        double cumulateDtime;

        [JsonIgnore]
        public bool PitchEnabled
        {
            get => pitchEnabled;
            set
            {
                if (pitchEnabled == value) return;
                pitchEnabled = value;
                // IsEnabled is raised as well because it derives from this flag.
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(PitchEnabled));
            }
        }
        
        [JsonIgnore]
        public bool RollEnabled
        {
            get => rollEnabled;
            set
            {
                if (rollEnabled == value) return;
                rollEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(RollEnabled));
            }
        }

        public double RollLimit
        {
            get => rollLimit;
            set
            {
                if (rollLimit == value) return;
                rollLimit = value;
                OnPropertyChanged(nameof(RollLimit));
            }
        }

        public double PitchLimit
        {
            get => pitchLimit;
            set
            {
                if (pitchLimit == value) return;
                pitchLimit = value;
                OnPropertyChanged(nameof(PitchLimit));
            }
        }

        public double RollTime
        {
            get => rollTime;
            set
            {
                if (rollTime == value) return;
                rollTime = value;
                OnPropertyChanged(nameof(RollTime));
            }
        }

        public double PitchTime
        {
            get => pitchTime;
            set
            {
                if (pitchTime == value) return;
                pitchTime = value;
                OnPropertyChanged(nameof(PitchTime));
            }
        }

        [JsonIgnore]
        public bool IsEnabled => PitchEnabled || RollEnabled;

        bool pitchEnabled;
        bool rollEnabled;
        double rollLimit = 4;
        double pitchLimit = 4;
        double rollTime = 4;
        double pitchTime = 5;
        
        public GroupedMotionState GetMotionState(ITimeData dt)
        {
            // The time keeps growing between calls, so the waves continue where the last frame
            // stopped.
            cumulateDtime += dt.ClampedDtSeconds;
            GroupedMotionState state = new GroupedMotionState
            { StateKind = $"QuickTest{PitchEnabled};{PitchLimit};{PitchTime};{RollEnabled}{RollLimit};{RollTime}" };
            // Example: PitchTime 5 and PitchLimit 4 at 1.25 s give sin(pi/2) times 4, so 4
            // degrees, and 0 again at 2.5 s; a zero period makes the argument non-finite, giving
            // NaN.
            state.PrimaryState.PitchDegrees = PitchEnabled ? Math.Sin(Math.PI * 2 / PitchTime * cumulateDtime) * PitchLimit : 0;
            state.PrimaryState.RollDegrees = RollEnabled ? Math.Sin(Math.PI * 2 / RollTime * cumulateDtime) * RollLimit : 0;
            return state;
        }

        internal GroupedMotionState GetState(IMotionGeometry geometry, ITimeData timeData, MotionDevice motionDevice)
        {
            // Geometry and device are not used; the state depends only on time and these settings.
            return GetMotionState(timeData);
        }

        internal void Disable()
        {
            // Clearing both flags also makes IsEnabled false, and a disabled axis yields 0
            // degrees.
            PitchEnabled = false;
            RollEnabled = false;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
