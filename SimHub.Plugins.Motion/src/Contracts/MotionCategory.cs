/*
 * Kinds of motion effect, reported through an effect's MotionCategory property: global, primary
 * platform, each extra axis, haptic and belt tensioner.
 */
namespace SimHub.Plugins.Motion.Contracts;

public enum MotionCategory
{
    MotionGlobal,
    MotionPrimaryPlatform,
    MotionExtraAxisSurge,
    MotionExtraAxisTractionLoss,
    MotionExtraAxisSway,
    Haptic,
    BeltTensioner,
    MotionExtraAxisSurgeSecondary,
    MotionExtraAxisHeave,
    MotionExtraAxisPitch,
    MotionExtraAxisRoll,
    MotionExtraAxisYaw
}
