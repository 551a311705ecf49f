using System;
using static SimHubWPF.GameSearchHelpers;

namespace SimHubWPF
{
    /// <summary>
    /// Extension methods for <see cref="GamePathSearchOptions"/>
    /// </summary>
    static class GamePathSearchOptionsExtensions
    {
        /// <summary>
        /// Turns your options into a reusable “path validator”.
        /// </summary>
        public static Func<string, bool> ToCheckDelegate(this GamePathSearchOptions options) => GameSearchHelpers.BuildValidator(options);

    }
}
