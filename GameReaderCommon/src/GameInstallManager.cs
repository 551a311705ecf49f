namespace GameReaderCommon
{
    public interface IGameInstallManager
    {
        /// <summary>
        /// Configure the udp port for interfaces that needs it.
        /// </summary>
        /// <param name="port">Desired udp port.</param>
        void SetUDPPort(int port);

        /// <summary>
        /// Give the directory where the steam game is installed.
        /// </summary>
        /// <param name="installPath"></param>
        void SetSteamInstallPath(string installPath);

        /// <summary>
        /// Configure the game to work with SimHUB.
        /// </summary>
        /// <returns></returns>
        bool ConfigureGame();

       

        /// <summary>
        /// Return the status of the interface regarding the game.  
        /// </summary>
        /// <returns>Current interface for this game</returns>
        GameInstallStatus GetInstallStatus();

    }

    /// <summary>
    /// Factory hook to create the install manager for a game.
    /// </summary>
    public interface IGameInstallManagerAttribute
    {
        IGameInstallManager CreateInstance();
    }

    /// <summary>
    /// Ignored means the user chose not to have the game configured.
    /// </summary>
    public enum GameInstallStatus
    {
        GameNotDetected,
        GameNotConfigured,
        GameConfigured,
        GameDetectionError,
        GameInstalled,
        Ignored
    }
}
