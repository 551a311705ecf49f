/*
 * Presents a motion device to the web API through properties that are evaluated on each read. The
 * geometry and controller lists wrap the device's display geometries and aggregated outputs in
 * ApiMotionGeometry and ApiMotionController views, building new wrappers every time.
 */
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ControllersAggregator;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Web.Controllers
{
    public class ApiMotionDevice
    {
        public ApiMotionDevice(MotionDevice motionDevice)
        {
            this.motionDevice = motionDevice;
        }

        private MotionDevice motionDevice;

        public string Name => motionDevice.Name;

        public string MotionDeviceId => motionDevice.DeviceId.ToString();

        public bool IsActive => motionDevice.IsActive;

        /// <summary>
        /// The state is sent as the name of its enum value.
        /// </summary>
        public string State => motionDevice.DeviceState.ToString();
        public bool IsEnabled => motionDevice.IsEnabled;

        public bool IsBusy => motionDevice.IsBusy;

        public bool DryRunMode => motionDevice.EnableDryRunMode;

        public bool IsManualControl => motionDevice.SimulatedMotionStateAggregator.IsEnabled;

        /// <summary>
        /// Null when the primary geometry or its display list is missing; the secondary list below
        /// follows the same rule for the secondary target.
        /// </summary>
        public List<ApiMotionGeometry> Geometry => motionDevice.GetGeometry(MotionTarget.Primary)?.DisplayGeometries?.Select(i => new ApiMotionGeometry(i))?.ToList();

        public List<ApiMotionGeometry> SecondaryGeometry => motionDevice.GetGeometry(MotionTarget.Secondary)?.DisplayGeometries?.Select(i => new ApiMotionGeometry(i))?.ToList();

        /// <summary>
        /// Null when the device has no output or the output has no aggregated outputs.
        /// </summary>
        public List<ApiMotionController> Controllers => motionDevice.Output?.AggregatedOutputs?.Select(i => new ApiMotionController(i))?.ToList();
    }
}
