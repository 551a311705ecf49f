/*
 * Names indicator codes as unsigned 16-bit values from 0 to 12 without gaps, grouped by blank
 * lines, with UNKNOWN = 13 after them.
 */
using GameReaderCommon;

namespace GSIReader.IL2.Models
{
    public enum IndicatorID : ushort
    {
        ENG_RPM = 0,
        ENG_MP = 1,
        ENG_SHAKE_FRQ = 2,
        ENG_SHAKE_AMP = 3,

        LGEARS_STATE = 4,
        LGEARS_PRESS = 5,

        EAS = 6,
        AOA = 7,

        ACCELERATION = 8,
        COCKPIT_SHAKE = 9,

        AGL = 10,

        FLAPS = 11,
        AIR_BRAKES = 12,

    UNKNOWN = 13
    }
}
