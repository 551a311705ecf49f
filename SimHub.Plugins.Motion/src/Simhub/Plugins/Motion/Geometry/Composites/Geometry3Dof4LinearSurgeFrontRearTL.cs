/*
 * A 3-DOF, four-linear-actuator geometry extended with a surge axis and a front/rear traction loss
 * axis. Both axes are stored with the geometry's JSON settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLFrontRear;
using SimHub.Plugins.Motion.Geometry.G4Actuators;

namespace SimHub.Plugins.Motion.Geometry.Composites
{
    public class Geometry3Dof4LinearSurgeFrontRearTL : CompositeGeometry<Geometry3Dof4Linear>
    {
        /// <summary>
        /// The base receives the name suffix, a pack URI for the preview image and a new inner
        /// Geometry3Dof4Linear.
        /// </summary>
        public Geometry3Dof4LinearSurgeFrontRearTL() : base(
            "with Surge + Front/Rear Traction loss",
            "/SimHub.Plugins.Motion;component/Ressources/3Dof2F2RPreview.png", new Geometry3Dof4Linear())
        {
        }
        /// <summary>
        /// JsonProperty makes Newtonsoft serialize these private axes, so their settings persist.
        /// </summary>
        [JsonProperty]
        private SurgeAxis SurgeAxis { get; set; } = new SurgeAxis();
        [JsonProperty]
        private TLFrontRearAxis TLFrontRearAxis { get; set; } = new TLFrontRearAxis();
        public override IEnumerable<IMotionExtraAxis> ExtraAxis
        {
            get
            {
                // Surge is yielded first and front/rear traction loss second, and consumers of
                // ExtraAxis see that order.
                yield return SurgeAxis;
                yield return TLFrontRearAxis;
            }
        }
    }
}
