/*
 * Enumerates 27 effect kinds numbered implicitly from 0. Unknown is 0, so an unset field reads as
 * Unknown. Inserting a member renumbers every later one.
 */
namespace GameReaderCommon.Enums
{
    public enum FFBType
    {
        Unknown,
        Vibration,
        LeftVibration,
        RightVibration,
        FrontLeftVibration,
        FrontRightVibration,
        RearLeftVibration,
        RearRightVibration,
        WheelLock,
        WheelSlide,
        GasWheelSlide,
        TestForce,
        Speed,
        Idle,
        Gear,
        RPMPercent,
        ReverseGearSpeed,
        Acceleration,
        Deceleration,
        RoadTexture,
        LeftRightVibration,
        SpeedLeft,
        SpeedRight,
        VirtualAbs,
        GearGrinding,
        Rumble,
        WheelSlip
    }
}
