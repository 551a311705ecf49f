using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Web.Controllers
{
    public class ApiMotionAxis
    {
        private MotionAxis i;
        private readonly IMotionGeometryItem motionGeometryItem;

        public double MaxValue { get; }
        public double MinValue { get; }
        public string AxisLabel { get; }
        public string AxisUnitShort { get; }
        public string AxisUnitLong { get; }
        public string DirectionLowLabel { get; }
        public string DirectionHighLabel { get; }

        public string AxisId { get; }

        public ApiMotionAxis(MotionAxis i, IMotionGeometryItem motionGeometryItem)
        {
            this.i = i;
            this.motionGeometryItem = motionGeometryItem;
            this.AxisId = ((int)i).ToString();
            this.MaxValue = motionGeometryItem.GetMotionAxisMaxValue(i) ?? 0;
            this.MinValue = motionGeometryItem.GetMotionAxisMinValue(i) ?? 0;
            this.AxisLabel = i.GetLabel();
            this.AxisUnitShort = i.GetShortUnitLabel();
            this.AxisUnitLong = i.GetLongUnitLabel();
            this.DirectionLowLabel = i.GetDirectionLabel1();
            this.DirectionHighLabel = i.GetDirectionLabel2();
        }
    }
}
