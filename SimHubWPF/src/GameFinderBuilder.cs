/*
 * Wraps search options in a new GameFinder, each with its own path cache.
 */
namespace SimHubWPF
{
    static class GameFinderBuilder
    {
        public static GameFinder BuildGameFinder(this GamePathSearchOptions options) => new GameFinder(options);
    }
}
