/*
 * Install and configuration states a game can report, with several members close in meaning, such
 * as Configured, GameConfigured and ConfiguredOk.
 */
namespace GameReaderCommon
{
    public enum GameInstallStatus
    {
        /// <summary>
        /// Value 0, so a status field that was never assigned reads as GameNotDetected.
        /// </summary>
        GameNotDetected,
        GameNotConfigured,
        MissingComponents,
        GameConfigured,
        GameDetectionError,
        GameInstalled,
        Ignored,
        Installed,
        NotInstalled,
        WrongConfiguration,
        NeedUpdate,
        InstallError,
        Unknown,
        ConfiguredOk,
        NotConfigured,
        UnknownError,
        NotAvailable,
        Error,
        GameNotFound,
        Configured,
        UserDismissedAutomaticConfigure,
        Unsupported,
        PluginNotInstalled,
    }
}
