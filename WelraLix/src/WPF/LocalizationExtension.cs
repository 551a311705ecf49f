using System;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://github.com/TaltaZa/Localization", "WelraLix.WPF")]

namespace WelraLix.WPF {
    /// <summary>
    /// {localization:Localization key}: the text of a resource key (or of a translatable string),
    /// kept up to date on language changes like SLoc.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class LocalizationExtension : MarkupExtension {
        public LocalizationExtension(object key) {
            Key = key;
        }

        [ConstructorArgument("key")]
        public object Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            if (Key is ITranslatableString translatable) {
                return translatable.Value;
            }
            return new SLoc(Key?.ToString()).ProvideValue(serviceProvider);
        }
    }

    /// <summary>
    /// {woteverLoc:Loc Key=..., FallbackValue=...}: the text of Key, or FallbackValue when no language
    /// holds it, kept up to date on language changes like SLoc.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class LocExtension : MarkupExtension {
        public string Key { get; set; }

        public string FallbackValue { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return new SLoc(Key, SLoc.GetEscapedText(FallbackValue)).ProvideValue(serviceProvider);
        }
    }
}
