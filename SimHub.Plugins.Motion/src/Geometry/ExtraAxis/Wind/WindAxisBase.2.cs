/*
 * Shared base for the wind fan geometries. Each subclass chooses which of the left, center and
 * right channels it reads and drives. All three wind input axes are declared with a 0..100 percent
 * range, and Premix passes the state through unchanged. NormalizeWind turns a channel's percent
 * and its fan's maximum into the -1..1 position that the subclasses send to their actuators.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using TaltaZa.Extensions;
using static System.Math;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind;

public abstract class WindAxisBase : MotionGeometryItemBase<WindAxisSettings>, IMotionExtraAxis
{
    public override bool IsPrimaryGeometry => false;

    public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Wind.png";

    public override string SettingsResume => "";

    public virtual string VariantName => null;

    public override string Name => "Wind";

    public override Control SettingsControl => new WindAxisUI { WindAxisBase = this };

    /// <summary>
    /// Bounds are given for all three wind axes, whichever subclass is in use; any other axis gets
    /// null.
    /// </summary>
    public override double? GetMotionAxisMaxValue(MotionAxis motionAxis) => motionAxis switch
    {
        MotionAxis.ExtraWindLeftPercent or MotionAxis.ExtraWindCenterPercent or MotionAxis.ExtraWindRightPercent => 100.0,
        _ => null
    };

    public override double? GetMotionAxisMinValue(MotionAxis motionAxis) => motionAxis switch
    {
        MotionAxis.ExtraWindLeftPercent or MotionAxis.ExtraWindCenterPercent or MotionAxis.ExtraWindRightPercent => 0.0,
        _ => null
    };

    public abstract override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true);

    public abstract override IEnumerable<ActuatorRole> GetOutputAxis();

    public abstract override GeometryResult Update(ITimeData timeData, IMotionState state, WindAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext);

    public IMotionState Premix(ITimeData timeData, IMotionState state) => state;

    public override void ResetSetupWarnings()
    {
        // nothing to do
    }

    public override void ResetStatesBeforeStarting()
    {
        // nothing to do
    }

    protected static double NormalizeWind(double percent, WindFanSettings settings)
    {
        // The input is clamped to 0..100, and so is the fan's MaxPercent, before scaling. For
        // example, 80% with MaxPercent 50 gives 40.
        percent = Max(0, Min(100, percent));
        percent = percent * MathExtensions.Clamp((double)settings.MaxPercent, 0d, 100d) / 100.0;

        // Route 0-100 botte vers [-1, 1] pour le path Percent
        double normalized = percent / 50.0 - 1.0;
        // 40 then maps to -0.2. An input of 0 always gives -1, so a stopped fan sits at the bottom
        // of the range.
        return Max(-1.0, Min(1.0, normalized));
    }
}
