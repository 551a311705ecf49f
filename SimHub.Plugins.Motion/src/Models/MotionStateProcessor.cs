/*
 * Moves a whole motion state toward a target by giving each axis its own follower of type T and
 * copying each follower's output into a shared current state. The constructor builds the limit
 * table first and then creates one finite follower per axis, plus an extra unbounded follower for
 * yaw. Each follower holds a reference to one FollowConfig from that table, so followers of the
 * same unit and kind share it. Update then calls the finite or unbounded follower for each target
 * axis, depending on IsContinuousYaw.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Transitions;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Models
{
    public class MotionStateProcessor<T> where T : SignalFollower, new()
    {
        /// <summary>
        /// Keyed by axis and kind; only YawDegrees has an Unbounded entry, so any other axis looked
        /// up as Unbounded is absent.
        /// </summary>
        private readonly Dictionary<(MotionAxis, MotionKind), T> _followers = new Dictionary<(MotionAxis, MotionKind), T>();
        /// <summary>
        /// Filled by SetSpeeds before any follower is built; a unit kind missing from it makes the
        /// constructor's indexer lookup throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<(UnitKind, MotionKind), FollowConfig> _configs = new Dictionary<(UnitKind, MotionKind), FollowConfig>();

        private readonly MotionState _current;

        /// <summary>
        /// Picks the unbounded yaw follower in Update; both yaw followers keep receiving velocity
        /// and reset calls either way.
        /// </summary>
        public bool IsContinuousYaw { get; set; }
        public MotionState Current => _current;
        public MotionStateProcessor()
        {
            _current = new MotionState();
            // Must run before the loop below, which reads these configs by indexer.
            SetSpeeds();
            foreach (var axis in MotionAxisExtensions.GetAllAxes())
            {
                var unitKind = axis.GetUnitKind();
                // Yaw gets a second, unbounded follower with faster limits so continuous rotation
                // can use different limits from bounded yaw.
                if (axis == MotionAxis.YawDegrees)
                {
                    var followerYawCont = new T();
                    followerYawCont.SetConfig(_configs[(unitKind, MotionKind.Unbounded)]);
                    _followers[(axis, MotionKind.Unbounded)] = followerYawCont;
                }
                var follower = new T();
                follower.SetConfig(_configs[(unitKind, MotionKind.Finite)]);
                _followers[(axis, MotionKind.Finite)] = follower;
            }
        }

        public void SetVelocity(MotionAxis axis, double velocity)
        {
            if (_followers.TryGetValue((axis, MotionKind.Finite), out var follower))
            {
                follower.SetVelocity(velocity);
            }
                
            // For yaw both followers get the same velocity, so switching IsContinuousYaw does not
            // start the other one from rest.
            if (_followers.TryGetValue((axis, MotionKind.Unbounded), out var followerYawCont))
            {
                followerYawCont.SetVelocity(velocity);
            }
        }


        public void Reset(IMotionState state)
        {
            foreach (var kv in _followers)
            {
                // Each follower starts at the given axis value with zero velocity; for yaw the
                // current value is written twice with the same number.
                kv.Value.Reset(state.GetAxis(kv.Key.Item1));
                _current.SetAxis(kv.Key.Item1, state.GetAxis(kv.Key.Item1));
            }
        }

        public void Update(IMotionState target, double deltaTime)
        {

            // Every axis the target reports must have a follower, or the dictionary indexer
            // throws.
            foreach (var kv in target.GetAllAxis())
            {
                if (kv.Key == MotionAxis.YawDegrees && IsContinuousYaw)
                {
                    _followers[(kv.Key, MotionKind.Unbounded)].Update(target.GetAxis(kv.Key), deltaTime);
                    _current.SetAxis(kv.Key, _followers[(kv.Key, MotionKind.Unbounded)].Current);
                }
                else
                {
                    _followers[(kv.Key, MotionKind.Finite)].Update(target.GetAxis(kv.Key), deltaTime);
                    _current.SetAxis(kv.Key, _followers[(kv.Key, MotionKind.Finite)].Current);
                }
            }
        }

        /// <summary>
        /// Example: finite degrees allow 12 deg/s and 12 × 1.5 = 18 deg/s² acceleration; unbounded
        /// yaw allows 40 deg/s and 40 × 0.8 = 32 deg/s².
        /// </summary>
        private void SetSpeeds()
        {
            _configs[(UnitKind.Degrees, MotionKind.Finite)] = new FollowConfig() { MaxSpeedPerSec = 12 };
            _configs[(UnitKind.Degrees, MotionKind.Unbounded)] = new FollowConfig() { MaxSpeedPerSec = 40, AccelRatio = 0.8 };
            _configs[(UnitKind.Millimeters, MotionKind.Finite)] = new FollowConfig() { MaxSpeedPerSec = 100 };
            _configs[(UnitKind.Percent, MotionKind.Finite)] = new FollowConfig() { MaxSpeedPerSec = 50 };
        }
    }
}
