/*
 * Launch details: only SteamId and StoreId can be set, and the rest are get-only.
 */
using System.Collections.Generic;

namespace GameReaderCommon.Launcher
{
    public interface ILauncherInfos
    {
        string DefaultStartupCommand { get; }

        string SteamId { get; set; }

        string SteamArguments { get; }

        Dictionary<string, SteamStartupOption> SteamStartupOptions { get; }
        string StoreId { get; set; }
    }
}
