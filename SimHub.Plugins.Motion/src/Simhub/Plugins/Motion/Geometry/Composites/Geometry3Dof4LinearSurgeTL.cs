/*
 * A 3-DOF, four-linear-actuator geometry extended with a surge axis and a single traction loss
 * axis. Both axes are stored with the geometry's JSON settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLSingle;
using SimHub.Plugins.Motion.Geometry.G4Actuators;

namespace SimHub.Plugins.Motion.Geometry.Composites
{
    public class Geometry3Dof4LinearSurgeTL : CompositeGeometry<Geometry3Dof4Linear>
    {
        /// <summary>
        /// The base receives the name suffix, a pack URI for the preview image and a new inner
        /// Geometry3Dof4Linear.
        /// </summary>
        public Geometry3Dof4LinearSurgeTL() : base(
            "with Surge + Traction loss",
            "/SimHub.Plugins.Motion;component/Ressources/3Dof2F2RPreview.png", new Geometry3Dof4Linear())
        {
        }
        /// <summary>
        /// JsonProperty makes Newtonsoft serialize these private axes, so their settings persist.
        /// </summary>
        [JsonProperty]
        private SurgeAxis SurgeAxis { get; set; } = new SurgeAxis();
        [JsonProperty]
        private TLSingleAxis TLSingleAxis { get; set; } = new TLSingleAxis();
        public override IEnumerable<IMotionExtraAxis> ExtraAxis
        {
            get
            {
                // Surge is yielded before traction loss, and consumers of ExtraAxis see that
                // order.
                yield return SurgeAxis;
                yield return TLSingleAxis;
            }
        }
    }
}
