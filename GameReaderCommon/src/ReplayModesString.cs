/*
 * Maps a ReplayModes value to its display text, or to null for any other value.
 */
namespace GameReaderCommon
{
    public static class ReplayModesString
    {
        public static string AsString(ReplayModes mode)
        {
            switch (mode)
            {
                case ReplayModes.Live:
                    return "Live";
                case ReplayModes.Record:
                    return "Record";
                case ReplayModes.Replay:
                    return "Replay";
                default:
                    return null;
            }
        }
    }
}
