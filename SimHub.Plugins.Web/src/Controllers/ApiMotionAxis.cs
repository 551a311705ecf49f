/*
 * Wraps one motion axis of a geometry item as a fixed set of values for the web API, all computed
 * once in the constructor. The limits come from the geometry item, and the label, units and
 * direction names come from the axis itself.
 */
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Web.Controllers
{
    public class ApiMotionAxis
    {
        private MotionAxis axis;
        private readonly IMotionGeometryItem motionGeometryItem;

        public double MaxValue { get; }
        public double MinValue { get; }
        public string AxisLabel { get; }
        public string AxisUnitShort { get; }
        public string AxisUnitLong { get; }
        public string DirectionLowLabel { get; }
        public string DirectionHighLabel { get; }

        public string AxisId { get; }

        public ApiMotionAxis(MotionAxis axis, IMotionGeometryItem motionGeometryItem)
        {
            this.axis = axis;
            this.motionGeometryItem = motionGeometryItem;
            // The id is the axis enum's underlying number as text, so an axis whose value is 3
            // gives "3".
            this.AxisId = ((int)axis).ToString();
            // A geometry that reports no limit yields 0, so an axis with neither limit reads as
            // the range 0 to 0.
            this.MaxValue = motionGeometryItem.GetMotionAxisMaxValue(axis) ?? 0;
            this.MinValue = motionGeometryItem.GetMotionAxisMinValue(axis) ?? 0;
            this.AxisLabel = axis.GetLabel();
            this.AxisUnitShort = axis.GetShortUnitLabel();
            this.AxisUnitLong = axis.GetLongUnitLabel();
            this.DirectionLowLabel = axis.GetDirectionLabel1();
            this.DirectionHighLabel = axis.GetDirectionLabel2();
        }
    }
}
