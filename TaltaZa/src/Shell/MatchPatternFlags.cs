using System;

namespace TaltaZa.Shell
{
    /// <summary>
    /// Flags of PathMatchSpecEx (PMSF_*), passed through by PathExtensions.MatchPattern.
    /// </summary>
    [Flags]
    public enum MatchPatternFlags : uint
    {
        Normal = 0x00000000,
        /// <summary>
        /// Not a PathMatchSpecEx flag: MatchPattern matches only the file's extension and clears it before the call.
        /// </summary>
        PMF_EXTENSION_ONLY = 0x80000000
    }
}
