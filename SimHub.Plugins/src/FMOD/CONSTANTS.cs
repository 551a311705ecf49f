/*
 * Holds fixed integer limits as compile-time constants for code in the FMOD namespace.
 */
namespace FMOD
{
    public class CONSTANTS
    {
        public const int MAX_CHANNEL_WIDTH = 32;
        public const int MAX_LISTENERS = 8;
        public const int REVERB_MAXINSTANCES = 4;
        public const int MAX_SYSTEMS = 8;
    }
}
