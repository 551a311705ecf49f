/*
 * Predicts the six motion axes a short time ahead by linear extrapolation. Each Prediction call
 * adds a timestamped copy of the input to a window of recent samples and measures velocity across
 * that window. It averages this with up to nineteen earlier estimates and adds velocity ×
 * AheadTimeSeconds to the current value.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Windows;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    /// <summary>
    /// Filters and predicts the 6-axis input
    /// to make it predictable
    /// </summary>
    public class SixDofInputPlanner
    {
        public double AheadTimeSeconds { get; set; } = 0.08;
        public double SmoothingTimeSeconds { get; set; } = 0.05;

        /// <summary>
        /// Samples no older than SmoothingTimeSeconds, oldest first; velocity is measured between
        /// the first and last entry.
        /// </summary>
        private readonly List<(double time, SixDofInput input)> _history = new List<(double, SixDofInput)>();
        /// <summary>
        /// Per-call velocity estimates, capped at 20 and kept across calls.
        /// </summary>
        private readonly List<SixDofInput> _velocityHistory = new List<SixDofInput>();


        public SixDofInput Prediction(SixDofInput currentValue, double currentTimeSeconds)
        {

            
            _history.Add((currentTimeSeconds, currentValue.Clone()));
            // An entry exactly SmoothingTimeSeconds old is kept; with the default 0.05 s, a sample
            // from 0.06 s ago is dropped.
            _history.RemoveAll(entry => currentTimeSeconds - entry.time > SmoothingTimeSeconds);

            if (_history.Count < 2) return currentValue.Clone();

            var prev = _history[0];
            var latest = _history[_history.Count - 1];
            double deltaTime = latest.time - prev.time;
            // Both early returns give a full clone, corners and offsets included, and add nothing
            // to the velocity list.
            if (deltaTime <= 0.0001) return currentValue.Clone();

            var latestVelocity = new SixDofInput()
            {
                Yaw = ((latest.input.Yaw - prev.input.Yaw) / deltaTime),
                Pitch = ((latest.input.Pitch - prev.input.Pitch) / deltaTime),
                Roll = ((latest.input.Roll - prev.input.Roll) / deltaTime),
                Heave = ((latest.input.Heave - prev.input.Heave) / deltaTime),
                Sway = ((latest.input.Sway - prev.input.Sway) / deltaTime),
                Surge = ((latest.input.Surge - prev.input.Surge) / deltaTime),
            };

            _velocityHistory.Add(latestVelocity);

            if (_velocityHistory.Count > 20)
            {
                _velocityHistory.RemoveAt(0);
            }

            var velocity = new SixDofInput();

            foreach (var vel in _velocityHistory)
            {
                velocity.Yaw += vel.Yaw;
                velocity.Pitch += vel.Pitch;
                velocity.Roll += vel.Roll;
                velocity.Heave += vel.Heave;
                velocity.Sway += vel.Sway;
                velocity.Surge += vel.Surge;
            }

            int count = _velocityHistory.Count;
            velocity.Yaw /= count;
            velocity.Pitch /= count;
            velocity.Roll /= count;
            velocity.Heave /= count;
            velocity.Sway /= count;
            velocity.Surge /= count;

            // Only the six axes are set; offsets and corners are zero in the result. Example,
            // starting with empty lists: heave 0 at 0 s, 2 at 0.02 s and 4 at 0.04 s gives two
            // velocities of 100/s, so with 0.08 s ahead the heave becomes 4 + 8 = 12.
            return new SixDofInput
            {
                Yaw = currentValue.Yaw + velocity.Yaw * AheadTimeSeconds,
                Pitch = currentValue.Pitch + velocity.Pitch * AheadTimeSeconds,
                Roll = currentValue.Roll + velocity.Roll * AheadTimeSeconds,
                Heave = currentValue.Heave + velocity.Heave * AheadTimeSeconds,
                Sway = currentValue.Sway + velocity.Sway * AheadTimeSeconds,
                Surge = currentValue.Surge + velocity.Surge * AheadTimeSeconds
            };
        }
    }
}
