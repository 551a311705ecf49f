/*
 * Provides a ChildOutput whose platform availability comes from a predicate passed at
 * construction, so effects can declare outputs inline with a lambda on the composite geometry.
 * Every other constructor argument goes straight to the ChildOutput base.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class GenericPlatformOutput : ChildOutput
    {
        private readonly Func<ICompositeGeometry, bool> availableOnCurrentPlatform;

        public GenericPlatformOutput(string name,MotionTarget motionTarget, double defaultOutputValue, ChildOutputCategory outputCategory, UnitKind unitKind, double maxOutput, Func<ICompositeGeometry, bool> availableOnCurrentPlatform) : base(name, motionTarget, outputCategory, defaultOutputValue, unitKind, maxOutput)
        {
            this.availableOnCurrentPlatform = availableOnCurrentPlatform;
        }

        /// <summary>
        /// Evaluated on each call against the geometry given, not cached.
        /// </summary>
        internal override bool AvailableOnCurrentPlatform(ICompositeGeometry geometry) =>
            this.availableOnCurrentPlatform(geometry);
    }
}
