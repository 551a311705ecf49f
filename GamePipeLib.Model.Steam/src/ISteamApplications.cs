/*
 * Two interfaces expose read-only string properties for a Steam application, and a local variant
 * adds a directory property and a parameterless refresh method.
 */
using log4net;

namespace GamePipeLib.Model.Steam
{
    public interface ISteamApplication
    {
        string GameName { get; }
        string AppId { get; }
        string InstallDir { get; }
    }

    public interface ILocalSteamApplication : ISteamApplication
    {
        string GameDir { get; }
        void RefreshFromAcf();
    }
}
