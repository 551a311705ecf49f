/*
 * Holds a haptic type and a haptic intensity setting as two public fields.
 */
namespace LanleLio
{
    public class MotorConfig
    {
        public SimNetHapticsType SimnetHapticType;
        public SimNetHapticsIntensityType SimnetHapticIntensity;
    }
}
