/*
 * Two launcher modes: Default is 0 and Custom is 1.
 */
namespace GameReaderCommon.Launcher.Default
{
    public enum DefaultLauncherMode
    {
        Default,
        Custom
    }
}
