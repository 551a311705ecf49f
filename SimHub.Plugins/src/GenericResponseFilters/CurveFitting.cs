/*
 * Selects spline or linear interpolation, each with Description text for display.
 */
using System.ComponentModel;

namespace SimHub.Plugins.GenericResponseFilters
{
    public enum CurveFitting
    {
        [Description("Spline interpolation")]
        Spline,
        [Description("Linear interpolation")]
        Linear
    }
}
