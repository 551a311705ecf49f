/*
 * Declares one concrete composite geometry per supported base geometry. Each of the twelve classes
 * gives GenericCompositeGeometry a specific base type and has a public parameterless constructor
 * that creates a new base geometry instance. This gives every wrapper its own base object and lets
 * the type be created without arguments, as Newtonsoft.Json requires when it rebuilds these types.
 * Apart from the base type, the classes share all their behaviour, including the extra-axis list,
 * with the generic parent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.Null;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Transitions;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;
using static SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltCommon.BeltAxisBase;

namespace SimHub.Plugins.Motion.Geometry.Composites
{
    public class GenericGeometry6DOFsBypass : GenericCompositeGeometry<G6Bypass.Geometry6DOFsBypass>
    {
        /// <summary>
        /// A new base geometry per instance means two wrappers of the same type never share base
        /// state.
        /// </summary>
        public GenericGeometry6DOFsBypass() : base(new G6Bypass.Geometry6DOFsBypass()) { }
    }

    public class GenericGeometryFourDofsLinear : GenericCompositeGeometry<FourDofs.GeometryFourDofsLinear>
    {
        public GenericGeometryFourDofsLinear() : base(new FourDofs.GeometryFourDofsLinear()) { }
    }

    public class GenericGeometryYawVRBypass : GenericCompositeGeometry<G6Bypass.GeometryYawVRBypass>
    {
        public GenericGeometryYawVRBypass() : base(new G6Bypass.GeometryYawVRBypass()) { }
    }

    public class GenericGeometry2Dof2Linear : GenericCompositeGeometry<G2Actuators.Geometry2Dof2Linear>
    {
        public GenericGeometry2Dof2Linear() : base(new G2Actuators.Geometry2Dof2Linear()) { }
    }

    /// <summary>
    /// This class and the two following ones wrap the three four-actuator 3-DOF variants and differ
    /// only in the base type they construct.
    /// </summary>
    public class GenericGeometry3Dof4Linear : GenericCompositeGeometry<G4Actuators.Geometry3Dof4Linear>
    {
        public GenericGeometry3Dof4Linear() : base(new G4Actuators.Geometry3Dof4Linear()) { }
    }

    public class GenericGeometry3Dof4Linear1F2R : GenericCompositeGeometry<G4Actuators.Geometry3Dof4Linear1F2R>
    {
        public GenericGeometry3Dof4Linear1F2R() : base(new G4Actuators.Geometry3Dof4Linear1F2R()) { }
    }

    public class GenericGeometry3Dof4Linear2F1R : GenericCompositeGeometry<G4Actuators.Geometry3Dof4Linear2F1R>
    {
        public GenericGeometry3Dof4Linear2F1R() : base(new G4Actuators.Geometry3Dof4Linear2F1R()) { }
    }

    public class GenericGeometry6DofsLinear : GenericCompositeGeometry<G6Stewart.Geometry6DOFsStewartLinear>
    {
        public GenericGeometry6DofsLinear() : base(new G6Stewart.Geometry6DOFsStewartLinear()) { }
    }

    public class GenericGeometry2DOFSeatMoverLinear : GenericCompositeGeometry<SeatMovers.Geometry2DOFSeatMoverLinear>
    {
        public GenericGeometry2DOFSeatMoverLinear() : base(new SeatMovers.Geometry2DOFSeatMoverLinear()) { }
    }

    public class GenericGeometry2DOFSeatMoverRotary : GenericCompositeGeometry<SeatMovers.Geometry2DOFSeatMoverRotary>
    {
        public GenericGeometry2DOFSeatMoverRotary() : base(new SeatMovers.Geometry2DOFSeatMoverRotary()) { }
    }

    public class GenericGeometry6DofsRotary : GenericCompositeGeometry<G6Stewart.Geometry6DOFsStewartRotary>
    {
        public GenericGeometry6DofsRotary() : base(new G6Stewart.Geometry6DOFsStewartRotary()) { }
    }

    /// <summary>
    /// Pairs the extra-axis list with a NullGeometry base, using the same pattern as the wrappers
    /// above.
    /// </summary>
    public class GenericGeometryNull : GenericCompositeGeometry<NullGeometry>
    {
        public GenericGeometryNull() : base(new NullGeometry()) { }
    }
}
