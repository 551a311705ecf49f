/*
 * Provides two ITranslatableString implementations. TranslatableConstant wraps a fixed string,
 * while TranslatableString resolves a resource key through LocalizationProvider every time Value
 * is read. TranslatableString subscribes to LanguageChanged and raises PropertyChanged for Value
 * only when the event concerns its own key, so bindings such as those from
 * TranslatableStringExtensions.BindTo refresh. The static From methods are the factory entry
 * points.
 */
using System.ComponentModel;
using System.Windows;

namespace WelraLix {
    public class TranslatableConstant : INotifyPropertyChanged, ITranslatableString {
        public TranslatableConstant(string value) {
            Value = value;
        }

        public string Value { get; }

        public string GetDefaultLanguageString() {
            return Value;
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Not raised by this class because its value never changes. It is present to satisfy
        /// INotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

    public class TranslatableString : INotifyPropertyChanged, ITranslatableString {
        public static ITranslatableString FromConstant(string value) {
            return new TranslatableConstant(value);
        }

        public static ITranslatableString FromNullableConstant(string value) {
            // Null or empty input gives null rather than a constant holding an empty string.
            if (string.IsNullOrEmpty(value))
                return null;

            return new TranslatableConstant(value);
        }


        public static ITranslatableString FromSLoc(string resourceKey, string defaultText = null) {
            return new TranslatableString(resourceKey, defaultText);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ResourceKey { get; }
        public string DefaultText { get; }

        public string Value {
            get { return Translate(); }
        }

        public string GetDefaultLanguageString() {
            // Ignores DefaultText and falls back to the key itself.
            return LocalizationProvider.Instance.GetDefaultLanguageValue(ResourceKey) ?? ResourceKey;
        }

        public TranslatableString(string resourceKey, string defaultText = null) {
            ResourceKey = resourceKey;
            DefaultText = defaultText;
            // The weak event manager stops the provider's event from keeping this object alive.
            WeakEventManager<LocalizationProvider, LangageChangedEventArgs>.AddHandler(LocalizationProvider.Instance, nameof(LocalizationProvider.LanguageChanged), OnLanguageChanged);
        }

        private void OnLanguageChanged(object sender, LangageChangedEventArgs e) {
            if (e.IsKey(ResourceKey)) {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        #region Traslate functions

        private string Translate() {
            // Evaluated on every read, so no cached value goes stale after a language change.
            return LocalizationProvider.Instance.GetValue(ResourceKey, DefaultText) ?? DefaultText ?? ResourceKey;
        }

        #endregion
    }
}
