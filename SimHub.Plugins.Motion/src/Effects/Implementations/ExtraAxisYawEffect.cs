/*
 * Adapts the 6-DOF yaw effect to a separate yaw axis, loading its defaults from Yaw6DofsEffect and
 * writing to the extra yaw axis. Whether continuous yaw exists and is enabled is read from the
 * YawAxis entries of a composite geometry.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Yaw;
using SimHub.Plugins.Motion.Models;
using System;
using System.ComponentModel;
using System.Linq;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    [DisplayName("Yaw")]
    public class ExtraAxisYawEffect : Yaw6DofsEffect
    {
        public override Type LoadDefaultsFromType()
        {
            return typeof(Yaw6DofsEffect);
        }

        public override string AxisNamePrefix => "Yaw Axis";

        public override string AxisIcon => RessourcesBasePath + "Icons/MotionYaw.png";

        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisYaw;

        protected override MotionAxis GetYawAxis()
        {
            return MotionAxis.ExtraYawDegrees;
        }

        protected override bool GetHasContinuousYaw(IMotionGeometry geometry)
        {
            // Only composite geometries are checked; true when any YawAxis among its extra axes
            // has UnlimitedYaw, false for every other geometry.
            if (geometry is ICompositeGeometry compositeGeometry)
            {
                return compositeGeometry.ExtraAxis.OfType<YawAxis>().Any(i => i.Settings.UnlimitedYaw);
            }

            return false;
        }

        protected override bool GetIsContinuousYawEnabled(IMotionGeometry geometry)
        {
            if (geometry is ICompositeGeometry compositeGeometry)
            {
                // Same test on IsContinuousYawEnabled, so one enabled yaw axis is enough.
                return compositeGeometry.ExtraAxis.OfType<YawAxis>().Any(i => i.Settings.IsContinuousYawEnabled);
            }

            return false;
        }
    }
}
