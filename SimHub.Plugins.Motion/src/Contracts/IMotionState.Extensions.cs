/*
 * Per-axis helpers for motion states that use the shared MotionAxisAccessors table to read and
 * write axes by enum. Mix and Reset return a new MotionState built from the input rather than
 * changing the input. Unknown axes throw ArgumentException.
 */
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Contracts
{
    public static class IMotionStateExtensions
    {
        /// <summary>
        /// Only axes listed in AxisAccessors are blended. For example, with sourceRatio 0.25,
        /// source 100 and target 20, the result is 100 × 0.25 + 20 × 0.75 = 40. Ratios outside 0 to
        /// 1 extrapolate rather than clamp.
        /// </summary>
        public static IMotionState Mix(this IMotionState target, double sourceRatio, IMotionState source)
        {
            var motionState = new MotionState(target);

            foreach (var accessor in MotionAxisAccessors.AxisAccessors)
            {
                accessor.Value.Setter(motionState, Mix(sourceRatio, accessor.Value.Getter(source), accessor.Value.Getter(motionState)));
            }

            return motionState;
        }

        private static double Mix(double sourceRatio, double srcValue, double currentValue)
        {
            return srcValue * sourceRatio + currentValue * (1 - sourceRatio);
        }

        public static IEnumerable<KeyValuePair<MotionAxis, double>> GetCornersAxis(this IMotionState state)
        {
            // Corners are yielded in a fixed order: front right, rear right, rear left, front
            // left.
            yield return new KeyValuePair<MotionAxis, double>(MotionAxis.CornerFrontRightMm, state.CornerFrontRightMm);
            yield return new KeyValuePair<MotionAxis, double>(MotionAxis.CornerRearRightMm, state.CornerRearRightMm);
            yield return new KeyValuePair<MotionAxis, double>(MotionAxis.CornerRearLeftMm, state.CornerRearLeftMm);
            yield return new KeyValuePair<MotionAxis, double>(MotionAxis.CornerFrontLeftMm, state.CornerFrontLeftMm);
        }

        public static IEnumerable<KeyValuePair<MotionAxis, double>> GetSideAxis(this IMotionState state)
        {
            yield return new KeyValuePair<MotionAxis, double>(MotionAxis.SideLeftMm, state.SideLeftMm);
            yield return new KeyValuePair<MotionAxis, double>(MotionAxis.SideRightMm, state.SideRightMm);
        }

        public static IEnumerable<KeyValuePair<MotionAxis, double>> GetAllAxis(this IMotionState state)
        {
            return MotionAxisAccessors.GetAllAxisDelegate(state);
        }

        /// <summary>
        /// Reads through the accessor table. An axis with no accessor throws ArgumentException
        /// rather than returning 0.
        /// </summary>
        public static double GetAxis(this IMotionState state, MotionAxis axis)
        {
            if (MotionAxisAccessors.AxisAccessors.TryGetValue(axis, out var accessor))
            {
                return accessor.Getter(state);
            }
            throw new ArgumentException($"Unknown axis: {axis}");
        }

        /// <summary>
        /// Takes MotionStateBase so it can write to the state directly. An axis missing from the
        /// accessor table throws, just as in GetAxis.
        /// </summary>
        public static void SetAxis(this MotionStateBase state, MotionAxis axis, double value)
        {
            if (MotionAxisAccessors.AxisAccessors.TryGetValue(axis, out var accessor))
            {
                accessor.Setter(state, value);
            }
            else
            {
                throw new ArgumentException($"Unknown axis: {axis}");
            }
        }
        /// <summary>
        /// Each listed axis is set to 0 on the new state. With no axes given, the result is an
        /// unchanged new state. An unknown axis throws.
        /// </summary>
        public static IMotionState Reset(this IMotionState state, params MotionAxis[] axis)
        {
            var motionState = new MotionState(state);

            foreach (var a in axis)
            {
                motionState.SetAxis(a, 0);
            }
            return motionState;
        }
    }
}
