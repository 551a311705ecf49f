/*
 * Motion state held as named doubles: yaw, pitch, roll and heave, four corners, two sides, extra
 * axes, belt tensioner and wind percentages, and surge and sway. The name suffixes give the units:
 * Degrees, Mm or Percent. Most members are read-only; a few have setters. Two methods compare
 * positions with another state and copy another state in.
 */
namespace SimHub.Plugins.Motion.Contracts
{
    public interface IMotionState
    {
        /// <summary>
        /// Yaw has a setter, while pitch and roll are read-only.
        /// </summary>
        double YawDegrees { get; set; }
        double PitchDegrees { get; }
        double RollDegrees { get; }
        double HeaveMm { get; }
        double CornerFrontLeftMm { get; }
        double CornerFrontRightMm { get; }
        double CornerRearLeftMm { get; }
        double CornerRearRightMm { get; }
        double SideLeftMm { get; }
        double SideRightMm { get; }
        double ExtraSurgeMm { get; }
        double ExtraHeaveMm { get; }
        double ExtraSurgeSecondaryMm { get; }
        double ExtraPitchDegrees { get; }
        double ExtraRollDegrees { get; }
        double ExtraYawDegrees { get; }
        double ExtraSwayMm { get; }
        double ExtraTLDegrees { get; }
        double ExtraBeltTensionerLeftPercent { get; }
        double ExtraBeltTensionerRightPercent { get; }
        double ExtraBeltTensionerCenterPercent { get; }
        double ExtraWindLeftPercent { get; }
        double ExtraWindRightPercent { get; }
        double ExtraWindCenterPercent { get; }
        double ExtraTLFrontMm { get; set; }
        double ExtraTLRearMm { get; set; }
        double Dummy1 { get; set; }
        double Dummy2 { get; set; }
        double SurgeMm { get; set; }
        double SwayMm { get; set; }

        /// <summary>
        /// The caller chooses includeFans; which members it covers is up to the implementation.
        /// </summary>
        bool ArePositionsEquals(IMotionState finalState, bool includeFans);

        void CopyFrom(IMotionState other);
    }
}
