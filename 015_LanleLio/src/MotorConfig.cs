namespace LanleLio
{
    /// <summary>
    /// Holds the haptic type and intensity settings together.
    /// </summary>
    public class MotorConfig
    {
        public SimnetHapticType SimnetHapticType;
        public SimnetHapticIntensity SimnetHapticIntensity;
    }
}
