/*
 * Loads a settings object of type TSettings from GameSettings.json under a per-game folder and
 * writes it back on Save; a load that throws or returns null leaves default-constructed settings.
 */
using SimHub.Plugins;
using System.Linq;
using TaltaZa;

namespace GameReaderCommon
{
    public class GameSettingsManager<TSettings> where TSettings : class, new()
    {
        public TSettings Settings;
        string settingsPath;
        public GameSettingsManager(IGameManager gameManager)
        {
            Settings = new TSettings();
            // GameManager must be set before the path is built, since GetGameStoragePath reads it.
            GameManager = gameManager;

            settingsPath = GetGameStoragePath("GameSettings.json");
            try
            {
                Settings = JsonExtensions.FromJsonFile<TSettings>(settingsPath) ?? new TSettings();
            }
            catch
            {
                Settings = new TSettings();
            }
        }

        public void Save()
        {
            Settings.ToJsonFileWithVersionning(settingsPath);
        }

        /// <summary>
        /// Builds a relative path with Path.Combine; e.g. ("a", "b") joins PluginsData, the game
        /// manager's relative path, a and b in that order.
        /// </summary>
        public string GetGameStoragePath(params string[] path)
        {
            var list = path.ToList();
            list.Insert(0, "PluginsData");
            list.Insert(1, GameManager.GetRelativeGameAndReaderReplayPath());
            return System.IO.Path.Combine(list.ToArray());
        }

        public IGameManager GameManager { get; }
    }
}
