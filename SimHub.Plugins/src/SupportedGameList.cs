using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SimHub.Plugins
{
    /// <summary>
    /// Restricts something to a set of game codes; an empty list allows every game.
    /// </summary>
    [Serializable]
    public class SupportedGameList
    {
        public ObservableCollection<string> SupportedGames { get; set; } = new ObservableCollection<string>();

        public bool IsAllowed(string gameName)
        {
            return SupportedGames.Count == 0 || SupportedGames.Any(i => string.Equals(i, gameName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The names of the allowed games joined by ", "; empty when every game is allowed.
        /// </summary>
        public string Description => string.Join(", ", SupportedGames.Select(code =>
            Configuration.Games.FirstOrDefault(g => string.Equals(g.Code, code, StringComparison.InvariantCultureIgnoreCase))?.Name ?? code));

        public string FriendlyDescription => SupportedGames.Count == 0 ? "any game" : Description;
    }
}
