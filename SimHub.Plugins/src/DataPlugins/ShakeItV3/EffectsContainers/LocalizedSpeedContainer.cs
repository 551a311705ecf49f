using System.Collections.Generic;
using System.Windows.Controls;
using GameReaderCommon.Enums;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// Speed feedback split left/right by the yaw rate: turning strengthens one side and weakens
    /// the other (or, in turns only mode, only the outer side plays).
    /// </summary>
    [ShakeItContainerMetadata(42, "Speed (curving)", "Provide speed proportional feedback, localized by the turns", "Speed/Wind")]
    public class LocalizedSpeedContainer : EffectsContainerBase<ToneOutput>
    {
        private SimpleGammaFilter filter = new SimpleGammaFilter();
        /// <summary>
        /// Defaults: speeds from 5 to 120, auto max speed on at 90 percent, curvature 50, and both
        /// sides playing outside turns.
        /// </summary>
        private int lowSpeed = 5;
        private int highSpeed = 120;
        private bool autoMaxSpeed = true;
        private double maxSpeedPercent = 90.0;
        private double currentAutoMaxSpeed;
        private int curvature = 50;
        private bool onlyInTurns;

        /// <summary>
        /// Left and right sit on the steering wheel's lateral placements, one effect for each side.
        /// </summary>
        [JsonIgnore]
        public EffectBase Left { get; } = new SpeedCurvingEffect("Left", FFBPlacement.SteeringWheelLeftLateral);

        [JsonIgnore]
        public EffectBase Right { get; } = new SpeedCurvingEffect("Right", FFBPlacement.SteeringWheelRightLateral);

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                yield return Left;
                yield return Right;
            }
        }

        public override FilterBase Filter => filter;

        /// <summary>
        /// New audio outputs start at 55.
        /// </summary>
        public override void SetAudioDefaults(ToneOutput output) => output.Frequency = 55;

        protected override UserControl GetEditControl() => new UI.Effects.SpeedCurving { DataContext = this };

        /// <summary>
        /// Whole-number speed bounds; an equal value raises no notification.
        /// </summary>
        public int LowSpeed
        {
            get => lowSpeed;
            set { if (lowSpeed == value) return; lowSpeed = value; OnPropertyChanged(nameof(LowSpeed)); }
        }

        public int HighSpeed
        {
            get => highSpeed;
            set { if (highSpeed == value) return; highSpeed = value; OnPropertyChanged(nameof(HighSpeed)); }
        }

        public bool AutoMaxSpeed
        {
            get => autoMaxSpeed;
            set { if (autoMaxSpeed == value) return; autoMaxSpeed = value; OnPropertyChanged(nameof(AutoMaxSpeed)); }
        }

        /// <summary>
        /// The percentage used together with AutoMaxSpeed, 90 by default.
        /// </summary>
        public double MaxSpeedPercent
        {
            get => maxSpeedPercent;
            set { if (maxSpeedPercent == value) return; maxSpeedPercent = value; OnPropertyChanged(nameof(MaxSpeedPercent)); }
        }

        /// <summary>
        /// 1..100: a higher curvature reacts to smaller yaw rates.
        /// </summary>
        public int Curvature
        {
            get => curvature;
            set { if (curvature == value) return; curvature = value; OnPropertyChanged(nameof(Curvature)); }
        }

        /// <summary>
        /// Off by default, so both sides play and the turn only shifts their balance.
        /// </summary>
        public bool OnlyInTurns
        {
            get => onlyInTurns;
            set { if (onlyInTurns == value) return; onlyInTurns = value; OnPropertyChanged(nameof(OnlyInTurns)); }
        }

        /// <summary>
        /// Runtime value that is never saved; setting an equal value raises nothing.
        /// </summary>
        [JsonIgnore]
        public double CurrentAutoMaxSpeed
        {
            get => currentAutoMaxSpeed;
            set { if (currentAutoMaxSpeed == value) return; currentAutoMaxSpeed = value; OnPropertyChanged(nameof(CurrentAutoMaxSpeed)); }
        }
    }
}
