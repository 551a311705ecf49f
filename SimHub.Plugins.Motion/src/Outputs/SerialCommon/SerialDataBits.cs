/*
 * Data bit counts whose values equal the counts, 7 and 8, each with a localized description.
 */
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.SerialCommon
{
    public enum SerialDataBits
    {
        [LocDescription("SerialDataBits", "7")]
        Seven = 7,
        [LocDescription("SerialDataBits", "8")]
        Height = 8
    }
}
