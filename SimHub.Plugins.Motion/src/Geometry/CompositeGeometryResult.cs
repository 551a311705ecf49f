/*
 * Pairs the geometry results for the primary and secondary motion targets. Constructors fill a
 * missing side with an empty GeometryResult, so neither property is set to null by these
 * constructors. Lookups pick a side by target and forward the query to that side's result.
 */
using System;
using System.Linq.Expressions;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Geometry
{
    public class CompositeGeometryResult
    {
        public CompositeGeometryResult(GeometryResult primaryGeometryResult, GeometryResult secondaryGeometryResult)
        {
            PrimaryGeometryResult = primaryGeometryResult;
            SecondaryGeometryResult = secondaryGeometryResult;
        }

        /// <summary>
        /// Both sides start empty.
        /// </summary>
        public CompositeGeometryResult()
            : this(new GeometryResult(), new GeometryResult())
        {
        }

        /// <summary>
        /// Only the primary side is given, and the secondary side starts empty.
        /// </summary>
        public CompositeGeometryResult(GeometryResult primaryGeometryResult)
            : this(primaryGeometryResult, new GeometryResult())
        {
        }

        public GeometryResult PrimaryGeometryResult { get; }
        public GeometryResult SecondaryGeometryResult { get; }

        /// <summary>
        /// Calls the action on the primary side, then on the secondary side.
        /// </summary>
        public void ForAll(Action<MotionTarget, GeometryResult> action)
        {
            action(MotionTarget.Primary, PrimaryGeometryResult);
            action(MotionTarget.Secondary, SecondaryGeometryResult);

        }

        public double GetAxisValueOrDefault(MotionTarget target, ActuatorRole role, double defaultValue)
        {
            return GetTarget(target).GetAxisValueOrDefault(role, defaultValue);
        }

        /// <summary>
        /// A target value other than Primary or Secondary falls back to the primary result.
        /// </summary>
        public GeometryResult GetTarget(MotionTarget target)
        {
            return target switch
            {
                MotionTarget.Primary => PrimaryGeometryResult,
                MotionTarget.Secondary => SecondaryGeometryResult,
                _ => PrimaryGeometryResult,
            };
        }

        public double GetBoostedAxisValueOrDefault(MotionTarget target, ActuatorRole role, double defaultValue)
        {
            return GetTarget(target).GetBoostedAxisValueOrDefault(role, defaultValue);
        }

        /// <summary>
        /// Builds a new pair from each side's own Clone.
        /// </summary>
        public CompositeGeometryResult Clone()
        {
            return new CompositeGeometryResult(PrimaryGeometryResult.Clone(), SecondaryGeometryResult.Clone());
        }
    }
}
