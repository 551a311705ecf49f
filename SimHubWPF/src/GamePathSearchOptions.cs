using System;
using System.Collections.Generic;
using static SimHubWPF.GameSearchHelpers;

namespace SimHubWPF
{
    /// <summary>
    /// Everything you need to describe a game’s discovery.
    /// </summary>
    internal class GamePathSearchOptions
    {
        /// <summary>
        /// Optional Steam app ID. If set, the finder will grab the install dir
        /// directly from the Steam library.
        /// </summary>
        public int? SteamId { get; set; }

        /// <summary>
        /// The EXE filename to look for when scanning compatibility store
        /// or joining folder paths (e.g. "pCARS2.exe").
        /// Required always.
        /// </summary>
        public string SearchExeName { get; set; }

        /// <summary>
        /// Optional custom predicate over a full path.
        /// E.g. filter out the 32-bit AMS2 when you only want 64-bit.
        /// </summary>
        public Func<string, bool> OptionalFilter { get; set; }

        /// <summary>
        /// If set, lookup the game path using this hive/key/value combo in registry.
        /// </summary>
        public RegistryLocation RegistryLocation { get; set; }

        /// <summary>
        /// If set, require the EXE’s major file version to equal this.
        /// </summary>
        public int? RequiredMajorFileVersion { get; set; }

        /// <summary>
        /// If set, require these files be present in the directory.
        /// </summary>
        public List<string> RequiredFilesInFolder { get; set; } = new List<string>();

        /// <summary>
        /// Optional path, relative to the game folder, used as the startup command
        /// instead of the EXE name.
        /// </summary>
        public string StartupSubPath { get; set; }


    }
}
