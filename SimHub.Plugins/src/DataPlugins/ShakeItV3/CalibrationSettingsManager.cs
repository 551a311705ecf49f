/*
 * Keeps one calibration data provider per game, keyed by the game code with the constructor's
 * prefix appended, and builds and initializes it the first time GetSettings asks for that game.
 * Reset swaps in a fresh provider without calling Init on it, Unload drops every cached provider,
 * and Save does nothing.
 */
using System.Collections.Generic;
using System.Timers;

using GameReaderCommon;

using MahApps.Metro.Controls;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;

using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3
{
    public class CalibrationSettingsManager
    {
        private Dictionary<string, CalibrationDataProvider> data = new Dictionary<string, CalibrationDataProvider>();
        public CalibrationSettingsManager(string settingsPrefix)
        {
            SettingsPrefix = settingsPrefix;
        }

        public string SettingsPrefix { get; }

        public CalibrationDataProvider GetSettings(string gameCode)
        {
            var r = data.GetOrAdd(gameCode + SettingsPrefix, () =>
            {
                var dataProvider = new CalibrationDataProvider(gameCode) { GameCode = gameCode };
                dataProvider.Init();
                return dataProvider;
            }, true);

            // Set on every lookup, so entries stored by Reset, which skips the object initializer,
            // also carry the game code.
            r.GameCode = gameCode;
            return r;
        }



        public void Save()
        {

        }

        internal void Reset(string gameCode)
        {
            data[gameCode + SettingsPrefix] = new CalibrationDataProvider(gameCode);
        }

        internal void Unload()
        {
            data.Clear();
        }
    }
}
