using System.Collections.Generic;

namespace TaltaZa
{
    /// <summary>
    /// Loose text search: the pattern's characters must appear in the text in order (case ignored), not
    /// necessarily side by side; "acc" matches "Assetto Corsa Competizione".
    /// </summary>
    public static class FuzzyMatcher
    {
        public static bool FuzzyMatch(string text, string pattern, out List<int> matchedPositions)
        {
            matchedPositions = new List<int>();
            int p = 0;
            for (int i = 0; i < text.Length && p < pattern.Length; i++)
            {
                if (char.ToLowerInvariant(text[i]) == char.ToLowerInvariant(pattern[p]))
                {
                    matchedPositions.Add(i);
                    p++;
                }
            }
            return p == pattern.Length;
        }
    }
}
