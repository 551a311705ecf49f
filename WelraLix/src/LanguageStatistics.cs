/*
 * Holds three translation counts for one language and a whole-number completion percentage derived
 * from them, raising change notifications so bound views refresh. The counts can only be set from
 * inside the assembly. Each setter does nothing when the value is unchanged. The total and
 * valid-count setters also announce the percentage, because it depends on both.
 */
using System.ComponentModel;
using System.Windows;

namespace WelraLix
{
    public class LanguageStatistics : INotifyPropertyChanged
    {
        int totalTranslations;
        int translatedCount;
        int translatedAndValidCount;

        public int TotalTranslations
        {
            get { return totalTranslations; }
            internal set
            {
                if (totalTranslations == value) return;
                totalTranslations = value;
                OnPropertyChanged(nameof(TranslationProgress));
                OnPropertyChanged(nameof(TotalTranslations));
            }
        }
        public int TranslatedCount
        {
            get { return translatedCount; }
            internal set
            {
                if (translatedCount == value) return;
                translatedCount = value;
                // The percentage does not read this count, so only its own name is announced.
                OnPropertyChanged(nameof(TranslatedCount));
            }
        }
        public int TranslatedAndValidCount
        {
            get { return translatedAndValidCount; }
            internal set
            {
                if (translatedAndValidCount == value) return;
                translatedAndValidCount = value;
                OnPropertyChanged(nameof(TranslationProgress));
                OnPropertyChanged(nameof(TranslatedAndValidCount));
            }
        }
        /// <summary>
        /// Divides the valid count by the total and truncates rather than rounds: 7 valid of 9
        /// gives 77.77…, reported as 77. Because the division is done in double, a zero total
        /// yields NaN or infinity instead of throwing.
        /// </summary>
        public double TranslationProgress => System.Math.Truncate(TranslatedAndValidCount / (double)TotalTranslations * 100.0);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
