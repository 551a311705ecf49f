/*
 * Contracts for managing a game's install setup and for factories that create such managers.
 */
using System.Threading.Tasks;

namespace GameReaderCommon
{
    public interface IGameInstallManager
    {
        void SetUDPPort(int port);
        void SetSteamInstallPath(string installPath);
        string GetWarningMessage();

        /// <summary>
        /// Runs configuration asynchronously and reports the outcome as a bool.
        /// </summary>
        Task<bool> ConfigureGame();
        GameInstallStatus GetInstallStatus();
        GameInstallManagerArguments GetArguments();
    }

    public interface IGameInstallManagerAttribute
    {
        IGameInstallManager CreateInstance();
    }
}
