/*
 * Declares 24 placement values, numbered implicitly from 0 in declaration order. All is 0, so a
 * default-initialized FFBPlacement reads as All.
 */
namespace GameReaderCommon.Enums
{
    public enum FFBPlacement
    {
        All,
        Front,
        Rear,
        Left,
        Right,
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight,
        Center,
        Chassis,
        FrontLeftLaterale,
        FrontRightLaterale,
        RearLeftLaterale,
        RearRightLaterale,
        LowLeft,
        LowRight,
        SteeringWheelLeftLateral,
        SteeringWheelRightLateral,
        Wheel1Vibration,
        Wheel2Vibration,
        Wheel3Vibration,
        Wheel4Vibration,
        /// <summary>
        /// None is 23, the last value, not 0.
        /// </summary>
        None,
    }
}
