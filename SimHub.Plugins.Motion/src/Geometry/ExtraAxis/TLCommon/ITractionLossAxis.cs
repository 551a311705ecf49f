namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.TLCommon
{
    /// <summary>
    /// Marks the traction loss extra axes (single and front/rear), which MotionDevice looks for among the primary geometry's
    /// extra axes (HasTractionLoss, TractionLossAxis). Written from its callers.
    /// </summary>
    public interface ITractionLossAxis : IMotionExtraAxis
    {
    }
}
