/*
 * Reuses TrackmaniaManager unchanged, adding no members of its own.
 */
using GameReaderCommon;

namespace Trackmania
{
    public class TrackmaniaTurboManager : TrackmaniaManager
    {
        public TrackmaniaTurboManager()
        {
        }
    }
}
