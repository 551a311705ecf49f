// Written for the AudioControl part: the program-wide volume of the played sounds that AudioPlayPlugin
// reads, publishes (SoundsVolume) and changes by its actions; no file declared it.
namespace SimHub.Plugins
{
    public static partial class Configuration
    {
        private static int soundVolume = 100;

        /// <summary>
        /// Volume of the played sounds in percent (0 to 100).
        /// </summary>
        public static int GetSoundVolume()
        {
            return soundVolume;
        }

        public static void SetSoundVolume(int volume)
        {
            soundVolume = volume;
        }
    }
}
