/*
 * Geometry item with a variant name. Premix takes frame timing and a motion state and returns a
 * motion state.
 */
using Newtonsoft.Json.Converters;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Geometry
{
    public interface IMotionExtraAxis : IMotionGeometryItem
    {
        string VariantName { get; }

        IMotionState Premix(ITimeData timeData, IMotionState state);
    }
}
