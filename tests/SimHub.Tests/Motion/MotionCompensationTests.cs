using System.IO.MemoryMappedFiles;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.MotionCompensation.OpenXR;
using SimHub.Plugins.Motion.MotionCompensation.OpenXR.CorEstimator;
using Xunit;

namespace SimHub.Tests.Motion
{
    /// <summary>
    /// The motion device's OpenXR motion compensation publishes the rig's pose in the shared map
    /// "Local\motionRigPose" as one SixDofData (sway, surge, heave, yaw, roll, pitch), written by
    /// SixDofsMotionCompensation.Update once Allocate has created the map.
    /// </summary>
    public class MotionCompensationTests
    {
        [Fact]
        public void WrittenPoseMatchesTheRigPose()
        {
            var compensation = new OpenXRMotionCompensation();
            var filters = new MotionCompensationFilterSettings(new GlobalMotionCompensationFilterSettings(), false);
            double[] Publish(MotionState state)
            {
                compensation.Update(new CompositeGeometryResult(new GeometryResult { MotionState = state }, new GeometryResult { MotionState = new MotionState() }),
                    new SixDofsMotionCompensationSettings(), new SixDofsMotionCompensationSettings(),
                    filters, new MotionCompensationOverride(), new SensorValues(), false, false);
                using (var map = MemoryMappedFile.OpenExisting(@"Local\motionRigPose"))
                using (var view = map.CreateViewAccessor(0, 6 * sizeof(double), MemoryMappedFileAccess.Read))
                {
                    var written = new double[6];
                    view.ReadArray(0, written, 0, 6);
                    return written;
                }
            }

            compensation.Allocate(true);
            try
            {
                var heave = Publish(new MotionState { HeaveMm = 25 });
                var tilt = Publish(new MotionState { RollDegrees = 4, PitchDegrees = 3 });
                Assert.Equal(new double[] { 0, 0, 25, 0, 0, 0 }, heave);
                // Update hands the builder -pitch, so the map carries pitch with the opposite sign
                Assert.Equal(new double[] { 0, 0, 0, 0, 4, -3 }, tilt);
            }
            finally
            {
                compensation.Allocate(false);
            }
        }

        /// <summary>
        /// The telemetry block shared with the motion compensation tool: this side marks itself connected while
        /// the tool has not yet said it is ready, so Ready still reads false.
        /// </summary>
        [Fact]
        public void ConnectedDoesNotMarkTheToolReady()
        {
            var telemetry = new EstimatorTelemetry { Connected = true };

            Assert.True(telemetry.Connected);
            Assert.False(telemetry.Ready);
        }

        /// <summary>
        /// With the receiver on and no block from the tool mapped, the pose read is not active, so it is not
        /// shown as being received.
        /// </summary>
        [Fact]
        public void AnInactivePoseIsNotShownAsReceived()
        {
            var compensation = new OpenXRMotionCompensation { EnableCorEstimatorReceiver = true };
            var geometry = (IMotionGeometry)new NoAxesGeometry().GetTransparentProxy();

            compensation.GetPose(geometry, null, null);
            compensation.UpdateUIData();

            Assert.False(compensation.PoseActive);
        }

        /// <summary>A geometry that reports no axes: every call returns an empty axis list.</summary>
        private class NoAxesGeometry : RealProxy
        {
            public NoAxesGeometry() : base(typeof(IMotionGeometry)) { }

            public override IMessage Invoke(IMessage msg) =>
                new ReturnMessage(new MotionAxis[0], null, 0, null, (IMethodCallMessage)msg);
        }
    }
}
