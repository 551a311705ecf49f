/*
 * Names event codes as 16-bit signed values, numbered without gaps from 0 to 14, with UNKNOWN = 15
 * following the last named code.
 */
using GameReaderCommon;

namespace GSIReader.IL2.Models
{
    public enum EventID : short
    {
        SET_FOCUS = 0,
        SETUP_ENG = 1,
        SETUP_GUN = 2,
        SETUP_LGEAR = 3,
        DROP_BOMB = 4,
        ROCKET_LAUNCH = 5,
        HIT = 6,
        DAMAGE = 7,
        EXPLOSION = 8,
        GUN_FIRE = 9,
        SRV_ADDR = 10,
        SRV_TITLE = 11,
        SRS_ADDR = 12,
        CLIENT_DAT = 13,
        CTRL_DAT = 14,
    UNKNOWN = 15
    }
}
