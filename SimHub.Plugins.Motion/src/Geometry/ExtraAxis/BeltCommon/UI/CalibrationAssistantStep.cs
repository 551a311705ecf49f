/*
 * Names the steps of the belt calibration assistant shown in the UI.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltCommon.UI
{
    public enum CalibrationAssistantStep
    {
        Center,
        Pull,
        Release,
        Parking,
        Commit
    }
}
