using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using Xunit;

namespace SimHub.Tests.Motion
{
    /// <summary>
    /// An output's channel idx takes the geometry axis that its ActuatorOrderingSettings assigns
    /// to it (MotionOutputBase.GetAxisValue: GetCurrentRolesLight()[idx], then
    /// CompositeGeometryResult.GetAxisValueOrDefault of that role). The
    /// output object cannot be built under Mono, so the test follows the same calls.
    /// </summary>
    public class ActuatorOrderingTests
    {
        [Fact]
        public void EachOutputChannelTakesItsAssignedAxis()
        {
            var ordering = new ActuatorOrderingSettings(3,
                new List<ActuatorRole> { ActuatorRole.LinearCornerFrontLeft, ActuatorRole.LinearCornerFrontRight }, null, false);
            var channels = ordering.CurrentRoles;
            channels[2].Role = ActuatorRole.LinearRearCenter;

            var geometry = new CompositeGeometryResult();
            geometry.PrimaryGeometryResult.SetAxisPosition(ActuatorRole.LinearCornerFrontLeft, 100, ActuatorMovementUnit.Percent, 0.1);
            geometry.PrimaryGeometryResult.SetAxisPosition(ActuatorRole.LinearCornerFrontRight, 100, ActuatorMovementUnit.Percent, 0.2);
            geometry.PrimaryGeometryResult.SetAxisPosition(ActuatorRole.LinearRearCenter, 100, ActuatorMovementUnit.Percent, 0.3);

            var sent = Enumerable.Range(0, 3).Select(idx =>
            {
                var channel = ordering.GetCurrentRolesLight()[idx];
                return geometry.GetAxisValueOrDefault(channel.MotionTarget, channel.Role, 0);
            }).ToArray();

            // channels are seeded from the default roles in order and numbered from 1
            Assert.Equal(new[] { 1, 2, 3 }, channels.Select(c => c.OutputNumber));
            Assert.Equal(new[] { 0.1, 0.2, 0.3 }, sent);
        }

        [Fact]
        public void TheRolesOfAGroupAreThoseAssignedToIt()
        {
            var roles = ActuatorRoleMeta.RolesIn(ComponentGroup.ThreeDOF);

            Assert.Contains(ActuatorRole.LinearCornerFrontLeft, roles);
            Assert.All(roles, role => Assert.Equal(ComponentGroup.ThreeDOF, role.GetGroup()));
        }
    }
}
