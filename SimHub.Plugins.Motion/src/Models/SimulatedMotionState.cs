/*
 * Produces simulated motion for a primary and a secondary target and combines them into one
 * grouped state. SimulatedMotionStateAggregator owns one SimulatedMotionState per target and links
 * each back to itself. Its UseSmoothTransitions, AutoMotionIsEnabled and AutoMotionIsActive flags
 * decide how each target builds its frame. Each target starts from its own axis values, then may
 * replace them with auto-motion output or add corner-test effects, and finally either passes the
 * result through a MotionStateFollower or uses it as is. UpdateUIData runs apart from this and
 * copies the last output and compensation values from the device for display.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

using PropertyChanged;

using Simhub.Plugins.Motion.Settings;

using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Common;

namespace SimHub.Plugins.Motion.Models
{
    /// <summary>
    /// The attribute lets PropertyChanged.Fody add INotifyPropertyChanged to this class.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SimulatedMotionStateAggregator
    {
        /// <summary>
        /// Both target states are created together with the aggregator and never replaced; the
        /// constructor links each one back to this instance.
        /// </summary>
        public SimulatedMotionState PrimarySimulatedMotionState { get; } = new SimulatedMotionState(MotionTarget.Primary);

        public SimulatedMotionState SecondarySimulatedMotionState { get; } = new SimulatedMotionState(MotionTarget.Secondary);

        private bool isEnabled;
        private bool isNeutral;
        /// <summary>
        /// The back-links let each target read UseSmoothTransitions inside GetState, and the two
        /// subscriptions keep IsNeutral up to date whenever either target changes.
        /// </summary>
        public SimulatedMotionStateAggregator()
        {
            this.PrimarySimulatedMotionState.Aggregator = this;
            this.SecondarySimulatedMotionState.Aggregator = this;

            this.PrimarySimulatedMotionState.IsNeutralChanged += IsNeutralChanged;
            this.SecondarySimulatedMotionState.IsNeutralChanged += IsNeutralChanged;
        }

        /// <summary>
        /// IsNeutral is true only when both targets are neutral; for example, a neutral primary
        /// with a non-neutral secondary gives false.
        /// </summary>
        private void IsNeutralChanged(object sender, EventArgs e)
        {
            this.IsNeutral = this.PrimarySimulatedMotionState.IsNeutral && this.SecondarySimulatedMotionState.IsNeutral;
        }

        /// <summary>
        /// The setter is private, so the value only changes through Enable and Disable.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            private set
            {
                if (isEnabled == value) return;
                isEnabled = value;
            }
        }

        public bool UseSmoothTransitions { get; set; } = true;

        /// <summary>
        /// A change in either direction clears AutoMotionIsActive through
        /// OnAutoMotionIsEnabledChanged, so auto motion must be activated again after each toggle;
        /// setting the current value does nothing.
        /// </summary>
        [JsonIgnore]
        public bool AutoMotionIsEnabled
        {
            get
            {
                return autoMotionIsEnabled;
            }
            set
            {
                if (autoMotionIsEnabled == value) return;
                autoMotionIsEnabled = value;
                OnAutoMotionIsEnabledChanged();
            }
        }

        [JsonIgnore]
        public bool AutoMotionIsActive { get; set; }

        public void OnAutoMotionIsEnabledChanged()
        {
            this.AutoMotionIsActive = false;
        }

        public bool IsNeutral
        {
            get => this.isNeutral;
            private set
            {
                if (isNeutral == value) return;
                isNeutral = value;
            }
        }

        /// <summary>
        /// Seeds LastState and LastRequestedState of both targets with copies of their current axis
        /// values before marking the aggregator enabled, so readers have a state before the first
        /// GetState call.
        /// </summary>
        public virtual void Enable()
        {
            this.PrimarySimulatedMotionState.LastState = new MotionState(this.PrimarySimulatedMotionState);
            this.PrimarySimulatedMotionState.LastRequestedState = new MotionState(this.PrimarySimulatedMotionState);
            this.SecondarySimulatedMotionState.LastState = new MotionState(this.SecondarySimulatedMotionState);
            this.SecondarySimulatedMotionState.LastRequestedState = new MotionState(this.SecondarySimulatedMotionState);

            this.IsEnabled = true;
        }

        /// <summary>
        /// Restores defaults: auto motion off and inactive, smoothing on. Axis values and corner
        /// elevations are kept; ResetState clears those.
        /// </summary>
        public virtual void Disable()
        {
            this.IsEnabled = false;
            this.AutoMotionIsEnabled = false;
            this.AutoMotionIsActive = false;
            this.UseSmoothTransitions = true;
        }


        private bool autoMotionIsEnabled;

        public void UpdateUIData(TimeData timeData, MotionDevice device)
        {
            this.PrimarySimulatedMotionState.UpdateUIData(timeData, device);
            this.SecondarySimulatedMotionState.UpdateUIData(timeData, device);
        }


        /// <summary>
        /// Both targets share the same dt and auto-motion flags but each uses its own geometry from
        /// the device. The kind passed to GroupedMotionState joins both kind strings:
        /// "SimulatedSimulated" in normal frames, with an auto-motion tick stamp and "True"
        /// included for a target in active auto motion. Each call also advances both targets'
        /// auto-motion clocks.
        /// </summary>
        public virtual GroupedMotionState GetState(ITimeData lastDt, MotionDevice device)
        {
            var stateV1A = this.PrimarySimulatedMotionState.GetState(device.GetGeometry(MotionTarget.Primary), lastDt, device, this.AutoMotionIsEnabled, this.AutoMotionIsActive);
            var stateV1B = this.SecondarySimulatedMotionState.GetState(device.GetGeometry(MotionTarget.Secondary), lastDt, device, this.AutoMotionIsEnabled, this.AutoMotionIsActive);

            return new GroupedMotionState(stateV1A.Item2 + stateV1B.Item2)
            {
                PrimaryState = stateV1A.Item1,
                SecondaryState = stateV1B.Item1,
                IsSimulatedState = true
            };
        }

        public void ResetState()
        {
            PrimarySimulatedMotionState.ResetState();
            SecondarySimulatedMotionState.ResetState();
        }
    }



    public partial class SimulatedMotionState: MotionStateBase
    {
        /// <summary>
        /// Raised only when IsNeutral actually changes; the aggregator listens to it to recompute
        /// its own IsNeutral.
        /// </summary>
        public event EventHandler IsNeutralChanged;
        private bool isNeutral;
        public bool IsNeutral
        {
            get => this.isNeutral;
            private set
            {
                if (this.isNeutral == value) return;
                this.isNeutral = value;
                this.OnIsNeutralChanged();
            }
        }

        private void OnIsNeutralChanged()
        {
            IsNeutralChanged?.Invoke(this, EventArgs.Empty);
        }


        #region Motion videos

        /// <summary>
        /// The four corner elevations are used only while TestCorners is on, when GetState passes
        /// them to the geometry in the order front-left, front-right, rear-left, rear-right.
        /// </summary>
        private double frontLeftCornerElevation;
        public double FrontLeftCornerElevation
        {
            get => frontLeftCornerElevation;
            set
            {
                if (frontLeftCornerElevation == value) return;
                frontLeftCornerElevation = value;
            }
        }

        private double frontRightCornerElevation;
        public double FrontRightCornerElevation
        {
            get => frontRightCornerElevation;
            set
            {
                if (frontRightCornerElevation == value) return;
                frontRightCornerElevation = value;
            }
        }

        private double rearLeftCornerElevation;
        public double RearLeftCornerElevation
        {
            get => rearLeftCornerElevation;
            set
            {
                if (rearLeftCornerElevation == value) return;
                rearLeftCornerElevation = value;
            }
        }

        private double rearRightCornerElevation;
        public double RearRightCornerElevation
        {
            get => rearRightCornerElevation;
            set
            {
                if (rearRightCornerElevation == value) return;
                rearRightCornerElevation = value;
            }
        }

        /// <summary>
        /// Turning the test off zeroes all four elevations, so turning it on again starts flat;
        /// turning it on keeps the current values.
        /// </summary>
        private bool testCorners;
        public bool TestCorners
        {
            get => testCorners;
            set
            {
                if (testCorners == value) return;
                testCorners = value;
                OnTestCornersChanged();
            }
        }

        public void OnTestCornersChanged()
        {
            if (!this.TestCorners)
            {
                this.ResetCorners();
            }
        }

        /// <summary>
        /// Zeroes every axis returned by GetAllAxis and then the corners. The follower and the
        /// Last* states are left as they are, so with smoothing on the output moves from its last
        /// value toward zero over the following frames.
        /// </summary>
        public void ResetState()
        {
            foreach (var axis in this.GetAllAxis())
            {
                this.SetAxis(axis.Key, 0d);
            }

            ResetCorners();
        }

        private void ResetCorners()
        {
            this.FrontLeftCornerElevation = 0d;
            this.FrontRightCornerElevation = 0d;
            this.RearLeftCornerElevation = 0d;
            this.RearRightCornerElevation = 0d;
        }
        #endregion

        /// <summary>
        /// Holds what GetState last returned: the follower's Current when smoothing, otherwise the
        /// requested state. UpdateUIData copies it into LastStateUI.
        /// </summary>
        internal IMotionState LastState;

        /// <summary>
        /// Changes only when UpdateUIData runs, so it can lag LastState by the gap between UI
        /// updates.
        /// </summary>
        private IMotionState lastStateUI;
        public IMotionState LastStateUI
        {
            get { return lastStateUI; }
            private set
            {
                if (Equals(lastStateUI, value)) return;
                lastStateUI = value;
            }
        }


        // Dual-TL
        [JsonIgnore]
        public double DualTLYaw
        {
            get { return dualTLYaw; }
            private set
            {
                if (dualTLYaw == value) return;
                dualTLYaw = value;
            }
        }

        [JsonIgnore]
        public double DualTLSway
        {
            get { return dualTLSway; }
            private set
            {
                if (dualTLSway == value) return;
                dualTLSway = value;
            }
        }

        // Dedicated surge
        [JsonIgnore]
        public double DedicatedSurge
        {
            get { return dedicatedSurge; }
            private set
            {
                if (dedicatedSurge == value) return;
                dedicatedSurge = value;
            }
        }

        [JsonIgnore]
        public double DedicatedSurgeSecondary
        {
            get { return dedicatedSurgeSecondary; }
            private set
            {
                if (dedicatedSurgeSecondary == value) return;
                dedicatedSurgeSecondary = value;
            }
        }

        // Dedicated heave
        [JsonIgnore]
        public double DedicatedHeave
        {
            get { return dedicatedHeave; }
            private set
            {
                if (dedicatedHeave == value) return;
                dedicatedHeave = value;
            }
        }

        private GeometryResult lastGeometryResult;

        public GeometryResult LastGeometryResult
        {
            get { return lastGeometryResult; }
            private set
            {
                if (Equals(lastGeometryResult, value)) return;
                lastGeometryResult = value;
            }
        }

        private double dualTLYaw;
        private double dualTLSway;

        private double dedicatedSurge;
        private double dedicatedSurgeSecondary;
        private double dedicatedHeave;

        /// <summary>
        /// Reads this target's entry from the device's last composite geometry result. If the
        /// result or the entry is missing, every value falls back to 0 and LastGeometryResult
        /// becomes null. Dedicated heave and surge values add the top and floor compensation axes;
        /// for example, top 1.5 and floor -0.5 give 1.0.
        /// </summary>
        public void UpdateUIData(TimeData timeData, MotionDevice device)
        {
            // Copies the reference held in LastState rather than taking a snapshot.
            this.LastStateUI = this.LastState;

            this.DualTLYaw = device.LastCompositeGeometryResult?.GetTarget(MotionTarget)?.MotionCompensationTLYaw ?? 0d;
            this.DualTLSway = device.LastCompositeGeometryResult?.GetTarget(MotionTarget)?.MotionCompensationTLSway ?? 0d;

            var motionCompensationTopHeaveAxis = device.LastCompositeGeometryResult?.GetTarget(MotionTarget)?.MotionCompensationTopHeaveAxis ?? 0d;
            var motionCompensationFloorHeaveAxis = device.LastCompositeGeometryResult?.GetTarget(MotionTarget)?.MotionCompensationFloorHeaveAxis ?? 0d;
            this.DedicatedHeave = motionCompensationTopHeaveAxis + motionCompensationFloorHeaveAxis;

            var motionCompensationTopSurgeAxis = device.LastCompositeGeometryResult?.GetTarget(MotionTarget)?.MotionCompensationTopSurgeAxis ?? 0d;
            var motionCompensationFloorSurgeAxis = device.LastCompositeGeometryResult?.GetTarget(MotionTarget)?.MotionCompensationFloorSurgeAxis ?? 0d;
            this.DedicatedSurge = motionCompensationTopSurgeAxis + motionCompensationFloorSurgeAxis;

            var topTheoreticalCenterOfMotionFocalSurgeSecondaryOffset = device.LastCompositeGeometryResult?.GetTarget(MotionTarget)?.MotionCompensationTopSurgeSecondaryAxis ?? 0d;
            var floorTheoreticalCenterOfMotionFocalSurgeSecondaryOffset = device.LastCompositeGeometryResult?.GetTarget(MotionTarget)?.MotionCompensationFloorSurgeSecondaryAxis ?? 0d;
            this.DedicatedSurgeSecondary = topTheoreticalCenterOfMotionFocalSurgeSecondaryOffset + floorTheoreticalCenterOfMotionFocalSurgeSecondaryOffset;

            this.LastGeometryResult = device.LastCompositeGeometryResult?.GetTarget(MotionTarget);
        }


        /// <summary>
        /// The state requested before smoothing; it equals LastState when smoothing is off or auto
        /// motion is active.
        /// </summary>
        public IMotionState LastRequestedState { get; internal set; }


        /// <summary>
        /// Carries the smoothed output between frames: Reset sets it to a state, Update takes the
        /// requested state with the clamped dt, and Current is what gets returned.
        /// </summary>
        private readonly MotionStateFollower follower = new MotionStateFollower();

        /// <summary>
        /// Kind string returned with normal frames; active auto-motion frames extend it.
        /// </summary>
        public string StateKind = "Simulated";

        public SimulatedMotionState(MotionTarget motionTarget)
        {
            // Each target gets its own auto-motion settings for its MotionTarget.
            this.AutoMotionStateSettings = new AutoMotionStateSettings(motionTarget);
            PropertyChanged += SimulatedMotionState_PropertyChanged;

            this.MotionTarget = motionTarget;
        }

        /// <summary>
        /// Auto-motion clock in seconds. It grows by the clamped dt on every call and is zeroed
        /// when auto motion is enabled but not active, so the first active frame sees a single dt,
        /// for example 0.01.
        /// </summary>
        private double cumulatedTime = 0;

        public const string SimulatedMotionStateKind = "Simulated movements";

        /// <summary>
        /// Builds one frame for this target and records it in LastRequestedState and LastState.
        /// Aggregator must be set beforehand, because the smoothing choice is read through it.
        /// </summary>
        public (MotionState, string) GetState(IMotionGeometry geometry, ITimeData lastDt, MotionDevice device, bool autoMotionEnabled, bool autoMotionActive)
        {
            this.cumulatedTime += lastDt.ClampedDtSeconds;

            // Default path: a copy of this object's own axis values.
            MotionState state = new MotionState(this);

            // Continuous yaw is off when no geometry is given.
            this.follower.IsContinuousYaw = geometry?.IsContinuousYawEnabled() ?? false;

            if (autoMotionEnabled)
            {
                // With auto motion enabled, the object's own axis values are dropped and the frame
                // starts from an empty state.
                state = new MotionState();

                if (autoMotionActive)
                {
                    // Auto motion is never smoothed; the follower is snapped to it so that leaving
                    // auto motion eases from the current position.
                    this.AutoMotionStateSettings.SetState(state, this.cumulatedTime, device);
                    // Active auto-motion frames skip the smoothing below; resetting the follower
                    // here means that, once auto motion stops, smoothing starts from the last
                    // auto-motion position.
                    this.follower.Reset(state);

                    LastRequestedState = state;
                    LastState = state;

                    // The kind changes whenever the auto-motion settings record a new LastChange,
                    // for example "Simulated" followed by the ticks and "True".
                    string newStateKind = StateKind + this.AutoMotionStateSettings.LastChange.Ticks.ToString() + autoMotionActive.ToString();

                    return (state, newStateKind);
                }

                // Enabled but not active: an empty state is passed on to the smoothing step and
                // the clock restarts from 0.
                this.cumulatedTime = 0;

            }
            else if (TestCorners)
            {
                // The geometry turns the corner elevations into per-axis effects with the Corner
                // pattern. Each effect's output is added to the current axis value, so several
                // effects on the same axis add up.
                var effects = geometry.GetHapticsFromCorners(Geometry.G2Actuators.HapticPattern.Corner, new[] {FrontLeftCornerElevation, FrontRightCornerElevation, RearLeftCornerElevation, RearRightCornerElevation}, 10, 10, false);
                foreach (var effect in effects)
                {
                    state.SetAxis(effect.MotionAxis, state.GetAxis(effect.MotionAxis) + effect.OutputValue);
                }
            }

            // With smoothing on, the follower's Current is returned and can lag the request. With
            // it off, the follower is reset to the request, so turning smoothing back on starts
            // from the current output.
            if (this.Aggregator.UseSmoothTransitions)
            {
                this.follower.Update(state, lastDt.ClampedDtSeconds);
                this.LastRequestedState = state;
                this.LastState = this.follower.Current;
                return (this.follower.Current, StateKind);
            }
            else
            {
                this.follower.Reset(state);
                this.LastRequestedState = state;
                this.LastState = state;
                return (state, StateKind);
            }
        }

        private AutoMotionStateSettings autoMotionStateSettings;

        public AutoMotionStateSettings AutoMotionStateSettings
        {
            get { return autoMotionStateSettings; }
            internal set
            {
                if (Equals(autoMotionStateSettings, value)) return;
                autoMotionStateSettings = value;
            }
        }

        private SimulatedMotionStateAggregator aggregator;

        /// <summary>
        /// Set by the aggregator's constructor; GetState reads UseSmoothTransitions through it.
        /// </summary>
        public SimulatedMotionStateAggregator Aggregator
        {
            get { return aggregator; }
            internal set
            {
                if (Equals(aggregator, value)) return;
                aggregator = value;
            }
        }

        /// <summary>
        /// Fixed at construction; selects this target's entry in the device's composite geometry
        /// result and its auto-motion settings.
        /// </summary>
        public MotionTarget MotionTarget { get; }
    }
}
