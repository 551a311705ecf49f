/*
 * A 3-DOF, four-linear-actuator geometry extended with one traction loss axis, which is stored
 * with its JSON settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLSingle;
using SimHub.Plugins.Motion.Geometry.G4Actuators;

namespace SimHub.Plugins.Motion.Geometry.Composites
{
    public class Geometry3Dof4LinearTL : CompositeGeometry<Geometry3Dof4Linear>
    {
        /// <summary>
        /// The base receives the name suffix, the preview image URI and a new inner
        /// Geometry3Dof4Linear.
        /// </summary>
        public Geometry3Dof4LinearTL() : base(
            "with Traction loss",
            "/SimHub.Plugins.Motion;component/Ressources/3Dof2F2RPreview.png", new Geometry3Dof4Linear())
        {
        }
        /// <summary>
        /// JsonProperty makes Newtonsoft serialize this private axis.
        /// </summary>
        [JsonProperty]
        private TLSingleAxis TLSingleAxis { get; set; } = new TLSingleAxis();
        public override IEnumerable<IMotionExtraAxis> ExtraAxis
        {
            get
            {
                yield return TLSingleAxis;
            }
        }
    }
}
