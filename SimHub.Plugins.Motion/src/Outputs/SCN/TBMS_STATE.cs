/*
 * State values run 0 to 4 in declaration order, with TMBS_NO_EXIST as 0.
 */
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.SCN
{
    public enum TBMS_STATE
    {
        TMBS_NO_EXIST,
        TMBS_INITIAL,
        TMBS_INIT_ERROR,
        TMBS_OPENING,
        TMBS_RUNNING
    }
}
