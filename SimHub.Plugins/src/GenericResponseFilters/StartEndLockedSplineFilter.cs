/*
 * Spline filter whose first and last points are pinned to Y values 0 and 100, and which seeds a
 * straight diagonal of three points when it has none.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.GenericResponseFilters
{
    public class StartEndLockedSplineFilter : SplineFilter
    {
        [JsonIgnore]
        public override double? LockedFirstPointY
        {
            get
            {
                return 0;
            }
        }

        [JsonIgnore]
        public override double? LockedLastPointY
        {
            get
            {
                return 100;
            }
        }

        public override void SetDefaults()
        {
            // Defaults go only into an empty list, so loaded points are kept.
            if (this.ControlPoints.Count == 0)
            {
                this.ControlPoints.Add(new ControlPoint(0,0));
                this.ControlPoints.Add(new ControlPoint(50, 50));
                this.ControlPoints.Add(new ControlPoint(100, 100));
            }
            
        }
    }
}
