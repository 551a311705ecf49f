/*
 * Member values are explicit codes, not baud rates, so casting a member to int gives 4 to 20
 * rather than a rate.
 */
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.SCN
{
    public enum TMBS_BAUD
    {
        TMBS_BAUD_9600 = 4,
        TMBS_BAUD_19200 = 5,
        TMBS_BAUD_38400 = 6,
        TMBS_BAUD_14400 = 17,
        TMBS_BAUD_57600 = 19,
        TMBS_BAUD_115200 = 20
    }
}
