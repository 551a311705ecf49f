/*
 * Int-backed session phases, numbered Idle 0 through Ended 3.
 */
namespace LorvoTro.WRC23
{
    public enum SessionState : int
    {
        Idle,
        Running,
        Paused,
        Ended
    }

}
