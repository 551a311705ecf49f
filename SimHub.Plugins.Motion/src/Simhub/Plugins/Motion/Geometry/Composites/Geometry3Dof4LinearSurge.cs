/*
 * Combines a Geometry3Dof4Linear base geometry with one surge extra axis, and reports that axis
 * through ExtraAxis.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge;
using SimHub.Plugins.Motion.Geometry.G4Actuators;

namespace SimHub.Plugins.Motion.Geometry.Composites
{
    public class Geometry3Dof4LinearSurge : CompositeGeometry<Geometry3Dof4Linear>
    {
        /// <summary>
        /// JsonProperty lets Newtonsoft.Json serialize this private axis, so its settings are saved
        /// and restored with the geometry.
        /// </summary>
        [JsonProperty]
        private SurgeAxis SurgeAxis { get; set; } = new SurgeAxis();

        public Geometry3Dof4LinearSurge() : base("with Surge", "/SimHub.Plugins.Motion;component/Ressources/3Dof2F2RPreview.png", new Geometry3Dof4Linear())
        {

        }

        public override System.Collections.Generic.IEnumerable<IMotionExtraAxis> ExtraAxis
        {
            get
            {
                // Each enumeration yields this single stored instance.
                yield return SurgeAxis;
            }
        }
    }
}
