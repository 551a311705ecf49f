using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Transitions;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltCommon
{
    /// <summary>
    /// Common part of the belt tensioner axes. An input percent of 0 holds the belt at its centre
    /// position, 100 at the pull limit and MaxReleasePercent (negative) at the release limit; the
    /// centre offset shifts the whole range.
    /// </summary>
    public abstract class BeltAxisBase : MotionGeometryItemBase<BeltAxisSettings>, IMotionExtraAxis
    {
        /// <summary>
        /// Position of one belt actuator: Result on -1..+1 over the full travel (0% gives -1) and
        /// the centre of the working range on 0..1.
        /// </summary>
        public struct BeltResult
        {
            public double Result;
            public double WorkingRangeCenter;
        }

        private readonly Dictionary<MotionAxis, double> lastPositions = new Dictionary<MotionAxis, double>();

        public override bool IsPrimaryGeometry => false;

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionBelt.png";

        public override string SettingsResume => $"Release {Settings.ReleaseLimit.Limit:0}%, Center {Settings.CenterPosition:0}%, Pull {Settings.PullLimit.Limit:0}%";

        public virtual string VariantName => null;

        public override Control SettingsControl => new BeltAxisSettingsEditor { Geometry = this, BeltAxisSettings = Settings };

        protected GeometryResultTransition GeometryResultTransition { get; set; }

        /// <summary>
        /// The belt can be released below its centre when the centre sits above the release limit.
        /// </summary>
        public bool CanChangeCenter => Settings.CenterPosition > Settings.ReleaseLimit.Limit;

        public virtual IMotionState Premix(ITimeData timeData, IMotionState state) => state;

        public override void ResetSetupWarnings()
        {
        }

        public override void ResetStatesBeforeStarting()
        {
            lastPositions.Clear();
            if (Settings.ResetOffsetAtStartup)
                ResetOffset();
        }

        /// <summary>
        /// Marks the belt calibrated once its release, centre and pull positions are set in the editor.
        /// </summary>
        public Task Calibrate(Control owner)
        {
            Settings.IsCalibrated = true;
            ApplySettings();
            return Task.CompletedTask;
        }

        public void IncreaseOffset() => SetOffset(Settings.CenterOffset + 1);

        public void DecreaseOffset() => SetOffset(Settings.CenterOffset - 1);

        public void ResetOffset() => SetOffset(0);

        private void SetOffset(double offset)
        {
            Settings.CenterOffset = offset.Clamp(-Settings.OffsetRange, Settings.OffsetRange);
        }

        protected double GetCenterOffset(ITimeData timeData, BeltAxisSettings currentSettings)
        {
            return currentSettings.CenterOffset;
        }

        /// <summary>
        /// The park position when the belt is kept parked, or when no game is connected and the
        /// settings keep it parked then; null otherwise.
        /// </summary>
        protected double? GetParkPosition(ITimeData timeData, IMotionInputData motionInputData, bool isSimulatedState)
        {
            var settings = Settings;
            if (settings.KeepParked)
                return settings.KeepParkedPosition;
            if (settings.KeepParkedWhenGameNotConnected && !isSimulatedState && !(motionInputData?.GameConnected ?? false))
                return settings.KeepParkedPosition;
            return null;
        }

        protected BeltResult TruncateDisplacementsSpeed(ITimeData timeData, MotionAxis axis, BeltAxisSettings currentSettings, double inputPercent,
            double timeDeltaSeconds, Action onLimitHit, IMotionInputData motionInputData, double centerOffset, double? parkPosition)
        {
            double center = currentSettings.CenterPosition;
            double pull = currentSettings.PullLimit.Limit;
            double release = currentSettings.ReleaseLimit.Limit;

            double input = inputPercent / 100.0;
            if (currentSettings.UseCorrectionCurve && input > 0)
                input = currentSettings.SplineFilter.GetOutput(input);

            double target = parkPosition ?? (center + input * (pull - center)).Clamp(release, pull) + centerOffset;
            target = target.Clamp(0, 100);

            timeDeltaSeconds = Math.Min(Math.Max(timeDeltaSeconds, 0.002), 0.010);
            double maxStep = currentSettings.ActuatorsSpikeFilterPercentPerSecond * timeDeltaSeconds;
            double last = lastPositions.TryGetValue(axis, out var l) ? l : target;
            double error = target - last;
            double position = target;
            if (Math.Abs(error) > maxStep)
            {
                position = last + Math.Sign(error) * maxStep;
                onLimitHit?.Invoke();
            }
            lastPositions[axis] = position;

            return new BeltResult
            {
                Result = position / 50.0 - 1.0,
                WorkingRangeCenter = ((center + centerOffset) / 100.0).Clamp(0, 1)
            };
        }
    }
}
