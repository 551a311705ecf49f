/*
 * Device states are numbered 0 to 14 by declaration order, starting with Disabled. Inserting or
 * moving a member shifts every later value.
 */
namespace Simhub.Plugins.Motion.Settings
{
    public enum MotionDeviceState
    {
        Disabled,

        Cooldown,

        Active,

        EStop,

        Idle,

        GoingToIdle,

        Failure,

        Stopping,

        Suspended,

        NotFound,

        Starting,

        InvalidConfiguration,

        NotConfigured,

        Calibrating,

        GoingToCalibration,
    }
}
