namespace LanleLio
{
    /// <summary>
    /// Kind of haptic actuator fitted to a pedal; a rumble motor has no frequency or intensity setting.
    /// </summary>
    public enum SimNetHapticsType
    {
        RumbleMotor,
    }

    /// <summary>
    /// Intensity setting of a pedal's haptic actuator.
    /// </summary>
    public enum SimNetHapticsIntensityType
    {
    }
}
