/*
 * Combines a four-actuator 3 DOF linear geometry with a single front/rear traction-loss extra
 * axis. The geometry is supplied to the composite base, and the axis is exposed through ExtraAxis.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLFrontRear;
using SimHub.Plugins.Motion.Geometry.G4Actuators;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Geometry.Composites
{
    public class Geometry3Dof4LinearFrontRearTL : CompositeGeometry<Geometry3Dof4Linear>
    {
        /// <summary>
        /// Json.NET serializes this private property because of the attribute. It is initialized
        /// inline so a newly constructed instance already has an axis to yield.
        /// </summary>
        [JsonProperty]
        private TLFrontRearAxis TLFrontRearAxis { get; set; } = new TLFrontRearAxis();

        public Geometry3Dof4LinearFrontRearTL() : base(
            "with Front/Rear traction loss", 
                "/SimHub.Plugins.Motion;component/Ressources/3Dof2F2RPreview.png",
                new Geometry3Dof4Linear()) 
        {
        }

        public override IEnumerable<IMotionExtraAxis> ExtraAxis
        {
            get
            {
                // Only one extra axis is yielded. It is read lazily, so each enumeration returns
                // the property's current value.
                yield return TLFrontRearAxis;
            }
        }
    }
}
