/*
 * Tests whether a GameFeatures value holds every bit of a flag, and treats a None value as holding
 * all flags.
 */
namespace GameReaderCommon
{
    public static class GameFeaturesExtensions
    {
        public static bool IsSet(this GameFeatures self, GameFeatures flag)
        {
            if(self == GameFeatures.None)
            {
                return true;
            }
            return ((self & flag) == flag);
        }
    }
}
