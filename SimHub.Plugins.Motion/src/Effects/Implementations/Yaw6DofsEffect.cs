/*
 * Drives platform yaw from the game's heading in two modes. If the geometry has continuous yaw
 * enabled and the settings ask for it, the unbounded angle from ContinuousYawTracker goes out
 * unclamped with fixed ±180 bounds, skipping washout and compression. Otherwise the same tracked
 * angle goes through washout and dynamic range compression within the settings' bounds and is
 * clamped. AfterProcessing stores the last yaw output in lastYaw, and wasUnlimited records the
 * mode. On every switch the tracker is reseeded from lastYaw and smoothing is reset, so the
 * platform carries on from its current position.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Models;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class Yaw6DofsEffect : SimpleRangeEffect<Yaw6DofsEffectSettings>, ITunableEffect, IDynamicRangeCompressionEffect
    {
        /// <summary>
        /// No parent type, so these settings are never synced from another effect.
        /// </summary>
        public override Type GetSyncParentEffectType() => null;

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            Settings.AccelerationFilter.Enabled = true;
            Settings.EnableDynamicRangeCompression = true;
            // Washout is on by default with a base of 80, and both scaling ranges start at 20.
            Settings.WashoutSettings.SoftValue.BaseWashout = 80;
            Settings.WashoutSettings.EnableWashout = true;

            Settings.ScalingRange.Output = 20;
            Settings.ScalingRange.Input = 20;

            if (targetGameFamily == GameFamily.Flight)
            {
                Settings.Smoothing = 70;
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        public override Control SettingsControl
        {
            get
            {
                return new Yaw6DofsEffectUI() { SimpleRangeEffect = this };
            }
        }
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        /// <summary>
        /// Holds the accumulated heading across frames; ResetStatesCore replaces it and
        /// UpdateSuspended clears its accumulator.
        /// </summary>
        protected ContinuousYawTracker ContinuousYawTracker = new ContinuousYawTracker();

        public Yaw6DofsEffect()
        {
            Settings.Smoothing = 50;
        }

        protected override void InitSettings(Yaw6DofsEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.YawDegrees, UnitKind.Degrees);
        }

        /// <summary>
        /// The name reads "Yaw (Continuous)" only while the geometry enables continuous yaw and the
        /// settings use it. The IsContinuousYawEnabled setter raises a change for Name so bound
        /// views refresh.
        /// </summary>
        public override string Name => "Yaw" + (IsContinuousYawEnabled && Settings.UseContinuousYaw ? " (Continuous)" : "");
        public override string Description => "Yaw rotation";
        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;
        public override string Icon => SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");

        private bool _hasContinuousYaw;
        /// <summary>
        /// Set from the geometry on every frame and on availability checks; PropertyChanged fires
        /// only when the value actually changes.
        /// </summary>
        public bool HasContinuousYaw
        {
            get => _hasContinuousYaw;
            private set
            {
                if (_hasContinuousYaw == value)
                    return;
                _hasContinuousYaw = value;
                NotifyPropertyChanged(nameof(HasContinuousYaw));
            }
        }

        private bool _isContinuousYawEnabled;
        public bool IsContinuousYawEnabled
        {
            get => _isContinuousYawEnabled;
            private set
            {
                if (_isContinuousYawEnabled == value)
                    return;
                _isContinuousYawEnabled = value;
                NotifyPropertyChanged(nameof(Name));
                NotifyPropertyChanged(nameof(IsContinuousYawEnabled));
            }
        }

        /// <summary>
        /// Kind gain is skipped only when continuous yaw is active and set to ignore the primary
        /// gain; in every other case it applies.
        /// </summary>
        public override bool ApplyKindGain(Yaw6DofsEffectSettings settings)
        {
            if (IsContinuousYawEnabled && settings.UseContinuousYaw && settings.ContinuousYawIgnorePrimaryGain)
            {
                return false;
            }

            return true;
        }

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, Yaw6DofsEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // Refreshes both geometry flags every frame and mirrors them into Settings, so the
            // name and settings follow the current geometry.
            HasContinuousYaw = GetHasContinuousYaw(geometry);
            Settings.HasContinuousYaw = HasContinuousYaw;
            IsContinuousYawEnabled = GetIsContinuousYawEnabled(geometry);
            Settings.IsContinuousYawEnabled = IsContinuousYawEnabled;

            if (IsContinuousYawEnabled && settings.UseContinuousYaw)
            {
                // Entering continuous mode, the current heading becomes the last reading and the
                // accumulator becomes the negated last output, normalized to ±180. Output is
                // -value, so with a last output of 30 the accumulator becomes -30, and the next
                // output is 30 minus the heading change.
                if (!wasUnlimited)
                {
                    ContinuousYawTracker.SetCurrent(data.OrientationYawDegrees, -lastYaw.NormalizeAngleTo180());
                    // Restarts smoothing on the yaw axis at the current heading, so the mode
                    // switch does not ramp from a stale smoothed value.
                    ResetSmoothing(MotionTarget, GetYawAxis(), data.OrientationYawDegrees);
                }
                ContinuousYawTracker.Update(data.OrientationYawDegrees);
                wasUnlimited = true;

                var value = ContinuousYawTracker.ContinuousYawDeg;

                var bounds = new EffectBounds()
                {
                    MaxInputRangeNegative = -180,
                    MaxInputRangePositive = 180,
                    MaxOutputRangeNegative = -180,
                    MaxOutputRangePositive = 180,
                };

                // Values are negated so positive game heading turns the platform the opposite way;
                // clamping is off because the accumulated angle is not bounded.
                yield return new MotionEffectComponent(MotionTarget, GetYawAxis(), -data.OrientationYawDegrees, -value, bounds, clampOutput: false, false);
                // Stops here, so continuous mode never reaches washout or compression.
                yield break;
            }
            else
            {
                // Leaving continuous mode reseeds the tracker the same way, so the clamped path
                // starts from the last output.
                if (wasUnlimited)
                {
                    ContinuousYawTracker.SetCurrent(data.OrientationYawDegrees, -lastYaw.NormalizeAngleTo180());
                    ResetSmoothing(MotionTarget, GetYawAxis(), data.OrientationYawDegrees);
                }

                // The clamped path also uses the accumulated angle rather than the raw heading.
                ContinuousYawTracker.Update(data.OrientationYawDegrees);

                var value = ContinuousYawTracker.ContinuousYawDeg;
                EffectBounds bounds = settings.GetBounds(axisCapabilities);

                // Cleared before yielding, so the next frame in this mode does not reseed.
                wasUnlimited = false;


                value = washout.Process(settings, value, bounds);

                bounds = DynamicRangeCompressionHelper.Compute(settings, value, data.TimeData, bounds);


                // Negated as in the continuous branch, but clamped within the compressed bounds.
                yield return new MotionEffectComponent(MotionTarget, GetYawAxis(), -data.OrientationYawDegrees, -value, bounds, clampOutput: true, false);
            }

        }

        /// <summary>
        /// Virtual, so a derived effect can drive another axis; outputs, smoothing resets and the
        /// AfterProcessing lookup all use this value.
        /// </summary>
        protected virtual MotionAxis GetYawAxis() => MotionAxis.YawDegrees;

        protected virtual bool GetHasContinuousYaw(IMotionGeometry geometry) => geometry.HasContinuousYaw();

        protected virtual bool GetIsContinuousYawEnabled(IMotionGeometry geometry) => geometry.IsContinuousYawEnabled();

        /// <summary>
        /// Only the accumulator is zeroed while suspended; the last reading is kept, and the next
        /// Update measures from it.
        /// </summary>
        public override void UpdateSuspended()
        {
            ContinuousYawTracker.ResetAccumulator();
        }

        public override void AfterProcessing(IList<MotionEffectComponent> values)
        {
            // Remembers the first yaw-axis output, or 0 if there is none; the next mode switch
            // reseeds the tracker from it.
            lastYaw = values.FirstOrDefault(i => i.MotionAxis == GetYawAxis())?.OutputValue ?? 0;
        }

        public override void ResetStatesCore()
        {
            // A fresh tracker has a NaN reference, so its next Update starts again from the
            // current heading with the accumulator at zero.
            ContinuousYawTracker = new ContinuousYawTracker();
            base.ResetStatesCore();
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Yaw;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // The availability check also refreshes the continuous-yaw flags, so they are known
            // before any frame is processed.
            HasContinuousYaw = geometry.HasContinuousYaw();
            Settings.HasContinuousYaw = HasContinuousYaw;
            IsContinuousYawEnabled = geometry.IsContinuousYawEnabled();
            Settings.IsContinuousYawEnabled = IsContinuousYawEnabled;

            return geometry is not Geometry.Composites.GenericGeometryNull && (geometry?.GetInputMotionAxis(true)?.Any(i => i == MotionAxis.YawDegrees) ?? false);
        }

        /// <summary>
        /// True when the previous frame went through the continuous branch; a change in this flag
        /// triggers the reseed.
        /// </summary>
        bool wasUnlimited;

        /// <summary>
        /// Last yaw output as recorded by AfterProcessing.
        /// </summary>
        double lastYaw;

		protected override void OnActivePresetChanged()
		{
			base.OnActivePresetChanged();

            // The flags are copied into Settings again after a preset change; otherwise they are
            // written only on the next frame or availability check.
            Settings.HasContinuousYaw = HasContinuousYaw;
            Settings.IsContinuousYawEnabled = IsContinuousYawEnabled;
        }
	}

    /// <summary>
    /// Turns a heading that wraps at ±180 into an accumulated angle by summing small per-update
    /// changes. It starts from zero on the first reading, and a single change over five degrees is
    /// treated as a jump that moves the baseline without adding to the total.
    /// </summary>
    public class ContinuousYawTracker
    {
        // Stato interno
        private double _lastYawDeg = double.NaN;
        /// <summary>
        /// NaN until the first Update; while NaN, the next Update initializes the tracker and
        /// zeroes the accumulator.
        /// </summary>
        private double _referenceYawDeg = double.NaN;
        private double _accumulatedYawDeg = 0;

        // Massimo delta ammesso in gradi per aggiornamento (scatto)
        private const double MaxAllowedDeltaDeg = 5.0;

        /// <summary>
        /// Continuous yaw in degrees relative to the first call.
        /// </summary>
        public double ContinuousYawDeg => _accumulatedYawDeg;

        /// <summary>
        /// Update continuous yaw with a new absolute yaw angle in degrees.
        /// </summary>
        /// <param name="currentYawDeg">Current absolute yaw angle in decimal degrees (-180..180)</param>
        public void Update(double currentYawDeg)
        {
            if (double.IsNaN(_referenceYawDeg))
            {
                // primo update, inizializza naturale
                _referenceYawDeg = currentYawDeg;
                _lastYawDeg = currentYawDeg;
                _accumulatedYawDeg = 0;
                return;
            }

            // Taking the shorter way round handles the wrap: from 179 to -179 the raw delta is
            // -358, which becomes +2.
            double delta = currentYawDeg - _lastYawDeg;

            // safety clamp -180..180
            if (delta > 180) delta -= 360;
            if (delta < -180) delta += 360;

            // A jump such as 10 to 90 (delta 80) leaves the accumulator unchanged and makes 90 the
            // new last reading.
            if (Math.Abs(delta) > MaxAllowedDeltaDeg)
            {
                // Scatto troppo grande, ignorare aggiornamento
				// Reset reference
				_referenceYawDeg = currentYawDeg;
				_lastYawDeg = currentYawDeg;
                return;
            }

            _accumulatedYawDeg += delta;
            _lastYawDeg = currentYawDeg;
        }

		/// <summary>
		/// The reference is left untouched. On a fresh tracker the reference is still NaN, so the
		/// next Update re-initializes and sets the accumulator back to zero.
		/// </summary>
		internal void SetCurrent(double lastYaw, double currentCumulator)
		{
			_accumulatedYawDeg = currentCumulator;
			_lastYawDeg = lastYaw;
		}

        internal void ResetAccumulator()
        {
            // The last reading stays, so a heading change above five degrees during suspension is
            // taken as a jump and not accumulated.
            _accumulatedYawDeg = 0;
        }
	}
}
