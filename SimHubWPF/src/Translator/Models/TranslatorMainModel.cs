/*
 * Loads the main-language resources from a directory and the target language from a single file,
 * then builds one TranslationWrapper per main-language key, sorted by key, sharing both resource
 * sets, the culture and the target language code.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using PropertyChanged;
using WelraLix;

namespace SimHubWPF.Translator.Models
{
    [AddINotifyPropertyChangedInterface]
    public class TranslatorMainModel
    {

        public TranslatorMainModel(string basePath, string targetPath, CultureInfo culture, string targetLanguageCode)
        {
            // base path is a directory within which all the base files are
            MainLanguage = new WelraLix.ResXWrapper(basePath);
            // target path is a single file
            TargetLanguage = new WelraLix.ResXDiffWrapper(targetPath);

            // load the base language
            Translations = new ObservableCollection<TranslationWrapper>(MainLanguage.Entries.OrderBy(i => i.Key).Select(i => new TranslationWrapper(MainLanguage, TargetLanguage, i.Key, culture, targetLanguageCode)));

            Culture = culture;
            TargetLanguageCode = targetLanguageCode;
        }

        public bool Changed { get; private set; }


        public ResXWrapper MainLanguage { get; }
        public ResXDiffWrapper TargetLanguage { get; }
        public ObservableCollection<TranslationWrapper> Translations { get; }
        public CultureInfo Culture { get; }
        public string TargetLanguageCode { get; }
    }
}
