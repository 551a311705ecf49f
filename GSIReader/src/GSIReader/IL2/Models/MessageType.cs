/*
 * Names two 32-bit unsigned values as the telemetry and motion message kinds.
 */
using GameReaderCommon;

namespace GSIReader.IL2.Models
{
    public enum MessageType : uint
    {
        TELEMETRY = 1409286401,
        MOTION_ID = 1229717760,
    }
}
