/*
 * SIO_DONE is 1 and SIO_ERROR is 0, so default(TMBS_SIO) is SIO_ERROR.
 */
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.SCN
{
    public enum TMBS_SIO
    {
        SIO_DONE = 1,
        SIO_ERROR = 0
    }
}
