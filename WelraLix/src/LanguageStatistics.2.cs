/*
 * Holds translation counts for a language; TranslationProgress is a percentage, so 45 of 60 gives
 * 75, and 0 of 0 gives NaN.
 */
using PropertyChanged;

namespace WelraLix
{
    [AddINotifyPropertyChangedInterface]
    public class LanguageStatistics
    {
        public int TotalTranslations { get; internal set; }

        public int TranslatedCount { get; internal set; }

        public double TranslationProgress => (double)TranslatedCount / (double)TotalTranslations * 100;
    }
}
