/*
 * Ranks port holders; FreePort disposes holders of strictly lower value.
 */
namespace System.IO.Ports
{
    public enum ConnectPriority
    {
        Low,
        Normal,
        High,
        Highest
    }
}
