/*
 * Works out whether a template expression is deterministic by visiting its parsed tree once,
 * caching the result on the value so later calls skip the visit.
 */
using NCalc;
using NCalc.Domain;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public static class NCALCHelper
    {
        public static void CheckIfDeterminist(GLCDTemplating.ExpressionValue value, Expression ex)
        {
            if (!value.IsDeterminist.HasValue)
            {
                GLCDTemplating.ParameterExtractionVisitor visitor = new();
                ex.ParsedExpression!.Accept(visitor);
                value.IsDeterminist = visitor.IsDeterminist;
            }
        }
    }
}
