/*
 * These flag bits combine; for example, YellowFlag | BlueFlag = 2 | 8 = 10.
 */
using System;

namespace GSIReader.ProjectMotorRacing.Models
{
    [Flags]
    public enum UDPFlagType
    {
        ChequeredFlag = 1,
        YellowFlag = 2,
        WhiteFlag = 4,
        BlueFlag = 8
    }
}
