/*
 * Exposes this game's metadata through IGameManagerDiscovery: the reader type, Steam id, display
 * name, code and feature flags.
 */
using GameReaderCommon;
using System;

namespace WarThunder
{
    public class WarThunderReaderDiscovery : IGameManagerDiscovery
    {
        public Type ReaderType { get { return typeof(WarThunderReader); } }
        public string SteamId { get { return "236390"; } }
        public string HelpPath { get { return null; } }
        public string Name { get { return "War Thunder (Planes only)"; } }
        public string Code { get { return "WARTHUNDER"; } }
        /// <summary>
        /// Both feature flags are combined with bitwise OR, so the game reports player name and
        /// other-cars-ahead support together.
        /// </summary>
        public GameFeatures GameFeatures { get { return GameFeatures.PlayerName | GameFeatures.OtherCarsAhead; } }
    }
}
