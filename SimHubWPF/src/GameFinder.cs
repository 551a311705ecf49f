using System;
using System.Diagnostics;
using System.IO;

namespace SimHubWPF
{
    /// <summary>
    /// Finds paths using the provided <see cref="GamePathSearchOptions"/>
    /// </summary>
    class GameFinder
    {
        readonly GamePathSearchOptions _options;
        /// <summary>
        /// A null result is not cached, so a failed search runs again on every GetMainPath call.
        /// </summary>
        string _cachedMainPath;

        public GameFinder(GamePathSearchOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// Searches for, and then returns folder-path to the game
        /// (or null if not found). First result is cached.
        /// </summary>
        public string GetMainPath() => _cachedMainPath ?? (_cachedMainPath = GameSearchHelpers.FindGamePath(_options));

        /// <summary>
        /// From the main path, builds the StartupSubpath path (or null if not found).
        /// </summary>
        public string GetDefaultStartupCommand()
        {
            var base_ = GetMainPath();
            if (string.IsNullOrWhiteSpace(base_))
                return null;

            // StartupSubPath wins over the EXE name, and the combined path is returned only when
            // that file exists.
            var subPath = _options.StartupSubPath ?? _options.SearchExeName;
            if (string.IsNullOrWhiteSpace(subPath))
                return null;

            var candidate = Path.Combine(base_, subPath);
            return File.Exists(candidate) ? candidate : null;
        }

        /// <summary>
        /// Builds a delegate to check if a process is part of this game.
        /// Pre-caches a bunch of validations from the options
        /// (like RequiredMajorFileVersion), and then runs them quicker
        /// each time.
        /// </summary>
        public Func<Process, bool> ToProcessCheckDelegate() => GameSearchHelpers.ToProcessCheckDelegate(_options);

        /// <summary>
        /// Removes the cached main path.
        /// </summary>
        public void Refresh()
        {
            // Forces the next GetMainPath call to search again, e.g. after the game is installed
            // or moved.
            _cachedMainPath = null;
        }
    }
}
