using System;

namespace TaltaZa.Shell
{
    /// <summary>
    /// Flags of PathMatchSpecEx (PMSF_*), passed through by PathExtensions.MatchPattern.
    /// </summary>
    [Flags]
    public enum MatchPatternFlags : uint
    {
        Normal = 0x00000000
    }
}
