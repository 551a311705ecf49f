using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace WelraLix {

    /// <summary>
    /// Storage for SLoc bindings.
    /// SLoc instances are kept in a list on an attached DependencyProperty of their target,
    /// so they live as long as the target object.
    /// </summary>
    public static class SLocStorage {
        /// <summary>
        /// Storing the list on the target ties each SLoc's lifetime to its element, since the
        /// language-change subscription is weak.
        /// </summary>
        private static readonly DependencyProperty SLocListProperty = DependencyProperty.RegisterAttached(
            "SLocListInternal", typeof(List<SLoc>), typeof(SLocStorage), new PropertyMetadata(null));

        /// <summary>
        /// Registers an SLoc instance with its target DependencyObject.
        /// </summary>
        public static void Attach(DependencyObject target, SLoc instance) {
            // Not thread-safe, so it must be called on the target's dispatcher thread.
            var sLocs = (List<SLoc>)target.GetValue(SLocListProperty);
            if (sLocs == null) {
                sLocs = new List<SLoc>();
                target.SetValue(SLocListProperty, sLocs);
            }
            sLocs.Add(instance);
        }

        /// <summary>
        /// Retrieves all SLoc instances attached to a DependencyObject.
        /// </summary>
        public static IEnumerable<SLoc> GetAttached(DependencyObject target) {
            return (IEnumerable<SLoc>)target.GetValue(SLocListProperty);
        }
    }

    /// <summary>
    /// Simple string helper class that provides PropertyChanged notifications for Translated Strings that work on services or non-StaticResource based texts.
    /// </summary>
    public class SLocTranslatedString : INotifyPropertyChanged {
        public string Key { get; }
        public string DefaultText { get; }

        public SLocTranslatedString(string key, string defaultText = null) { 
            // A null key is rejected. An empty key is allowed.
            Key = key ?? throw new ArgumentNullException(nameof(key));
            DefaultText = defaultText;
            WeakEventManager<LocalizationProvider, LangageChangedEventArgs>.AddHandler(LocalizationProvider.Instance, nameof(LocalizationProvider.LanguageChanged), OnLanguageChanged);
        }

        private void OnLanguageChanged(object sender, LangageChangedEventArgs e) {
            if (e.IsKey(Key)) {
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Read on every get, so it always reflects the current language.
        /// </summary>
        public string Value => LocalizationProvider.Instance.GetValue(Key, DefaultText) ?? DefaultText ?? Key;

        public override string ToString() => Value;

        /// <summary>
        /// PropertyChanged event raised when the translated value changes (for example, after a language change).
        /// UI controls should subscribe to this event to update their bindings.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for the specified property.
        /// </summary>
        /// <param name="name">Name of the property that changed.</param>
        protected void OnPropertyChanged(string name) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// An extension to resolve static resources with Localization
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class SLoc : MarkupExtension {
        public static event EventHandler<SLoc> SLocCreated;

        public string ResourceKey { get; private set; }
        public string DefaultText { get; private set; }

        private Object targetObject;
        private Object targetProperty;

        public SLoc() {
            // Raised from every constructor before ResourceKey is assigned, so handlers see the
            // key still null.
            SLocCreated?.Invoke(this, this);
        }

        public SLoc(string resourceKey, string defaultText) : this() {
            ResourceKey = resourceKey;
            DefaultText = defaultText;
        }

        public SLoc(string resourceKey) : this() {
            ResourceKey = resourceKey;
        }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            try {
                if (string.IsNullOrEmpty(ResourceKey)) {
                    throw new InvalidOperationException("ResourceKey cannot be empty.");
                }

                // Get the target object and property FIRST to ensure we have the context when LanguageChanged fires
                IProvideValueTarget service = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
                if (service != null) {
                    // Captured before subscribing, so UpdateTargetValue has a target when
                    // LanguageChanged fires.
                    // An instance already bound to a real target hands each further target to its own copy.
                    if (targetObject != null && !(targetObject is MarkupExtension || targetObject is DependencyProperty)
                        && !ReferenceEquals(targetObject, service.TargetObject)) {
                        return new SLoc(ResourceKey, DefaultText).ProvideValue(serviceProvider);
                    }
                    targetObject = service.TargetObject;
                    targetProperty = service.TargetProperty;

                    // Sometimes the platform wraps markup extensions in other markup extensions or sets DataContext targets directly.
                    // Returning the MarkupExtension or dependency property itself allows the platform to correctly resolve the Value cycles.
                    if (targetObject is MarkupExtension || targetObject is DependencyProperty) {
                        // Inside a template or setter the target is shared, so the extension is
                        // returned and evaluated again later for each real target.
                        return this;
                    }
                }

                // Only attach to storage for DependencyObjects. Skip setter-based SLocs to prevent memory leaks
                if (targetObject is DependencyObject dpTargetObject) {
                    SLocStorage.Attach(dpTargetObject, this);
                }

                // Use weak event manager to prevent memory leaks
                WeakEventManager<LocalizationProvider, LangageChangedEventArgs>.AddHandler(LocalizationProvider.Instance,
                    nameof(LocalizationProvider.LanguageChanged), OnLanguageChanged);

                // Fetch the value immediately
                return Translate();
            } catch {
                return DefaultText;
            }
        }

        private void OnLanguageChanged(object sender, LangageChangedEventArgs e) {
            // Updates on every language change, without the IsKey filter the string wrappers use.
            UpdateTargetValue();
        }

        public string Translate() {
            var defaultText = GetUnscapedDefaultText();
            return LocalizationProvider.Instance.GetValue(ResourceKey, defaultText) ?? defaultText ?? ResourceKey;
        }

        internal void UpdateTargetValue() {
            if (targetObject == null || targetProperty == null) {
                return;
            }

            var translationResult = Translate();
            switch (targetProperty) {
                case DependencyProperty dp:
                    // Set failures, such as a sealed or frozen target or a wrong thread, are
                    // ignored.
                    try { ((DependencyObject)targetObject).SetValue(dp, translationResult); } catch { }
                    break;
                case PropertyInfo pi:
                    try { pi.SetValue(targetObject, translationResult); } catch { }
                    break;
            }
        }

        public string GetUnscapedDefaultText() {
            // Reverses GetEscapedText. "&amp;" is replaced last so that "&amp;quot;" comes back as
            // "&quot;" and is not decoded twice.
            return DefaultText?.Replace("&quot;", @"""").Replace("[apos]", "'").Replace("&amp;", "&");
        }

        public static string GetEscapedText(string text) {
            if (text == null) {
                return null;
            }

            // "&" is escaped first so the entities added after it are not escaped again. Example:
            // a"&'b becomes a&quot;&amp;[apos]b.
            return text.Replace("&", "&amp;").Replace(@"""", "&quot;").Replace("'", "[apos]");
        }

        public static string GetValue(string resourceKey, string defaultText = null) {
            try {
                if (string.IsNullOrEmpty(resourceKey)) {
                    throw new InvalidOperationException("The ResourceKey property cannot be null or empty");
                }

                return LocalizationProvider.Instance.GetValue(resourceKey, defaultText) ?? defaultText ?? resourceKey;
            } catch {
                // Also returns defaultText (possibly null) if the provider throws.
                return defaultText;
            }
        }

        /// <summary>
        /// Gets a translated string that provides PropertyChanged notifications for language changes.
        /// </summary>
        /// <param name="resourceKey">The resource key to translate.</param>
        /// <param name="defaultText">Optional default text to use when translation is not found.</param>
        /// <returns>An instance of <see cref="SLocTranslatedString"/>.</returns>
        public static SLocTranslatedString GetTranslatedString(string resourceKey, string defaultText = null) {
            return new SLocTranslatedString(resourceKey, defaultText);
        }

        /// <summary>
        /// Gets an translatable string object.
        /// </summary>
        /// <param name="resourceKey">The resource key to translate.</param>
        /// <param name="defaultText">Optional default text to use when translation is not found.</param>
        /// <returns>An instance of <see cref="ITranslatableString"/>.</returns>
        public static ITranslatableString GetTranslatableString(string resourceKey, string defaultText = null) {
            return TranslatableString.FromSLoc(resourceKey, defaultText);
        }
    }

    /// <summary>
    /// An extension to resolve from Ressources with Localization - the ResourcKey is the same as the DefaultText
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class SLocE : MarkupExtension {
        public static event EventHandler<SLocE> SLocECreated;

        protected SLocE() {
            SLocECreated?.Invoke(this, this);
        }

        public SLocE(string defaultText) : this() {
            this.DefaultText = defaultText;
        }

        [ConstructorArgument("defaultText")]
        public string DefaultText { get; set; }

        public sealed override object ProvideValue(IServiceProvider serviceProvider) {
            if (string.IsNullOrEmpty(DefaultText)) {
                throw new InvalidOperationException("The DefaultText property cannot be null or empty");
            }

            // The text itself is the key, so editing the text in XAML changes which resource it
            // resolves.
            return LocalizationProvider.Instance.GetValue(DefaultText, DefaultText) ?? DefaultText;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="resourceKey">Key of the resource.</param>
        /// <param name="defaultText">The default text.</param>
        /// <returns>The ressource and if it doesn't exist its default</returns>
        public static string GetValue(string resourceKey, string defaultText = null) {
            if (string.IsNullOrEmpty(resourceKey)) {
                throw new InvalidOperationException("The ResourceKey property cannot be null or empty");
            }

            // Unlike SLoc.GetValue, an empty key throws here instead of returning the default.
            return LocalizationProvider.Instance.GetValue(resourceKey, defaultText) ?? defaultText ?? resourceKey;
        }
    }

    /// <summary>
    /// An extension to resolve static Integer Ressources with Localization.
    /// Doesn't support PropertyChange on LanguageChange.
    /// </summary>
    [MarkupExtensionReturnType(typeof(int))]
    public class ILoc : MarkupExtension {
        public static event EventHandler<ILoc> ILocCreated;

        protected ILoc() {
            ILocCreated?.Invoke(this, this);
        }

        public ILoc(string resourceKey, int defaultValue) : this() {
            ResourceKey = resourceKey;
            DefaultValue = defaultValue;
        }

        public ILoc(string resourceKey) : this() {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; set; }
        /// <summary>
        /// Private with no setter, so the default comes only from the constructor. Without it the
        /// default is 0.
        /// </summary>
        private int DefaultValue { get; }

        public sealed override object ProvideValue(IServiceProvider serviceProvider) {
            if (string.IsNullOrEmpty(ResourceKey)) {
                throw new InvalidOperationException("The ResourceKey property cannot be null or empty");
            }

            string result = LocalizationProvider.Instance.GetValue(ResourceKey, DefaultValue.ToString());
            if (result == null) {
                result = DefaultValue.ToString();
            }

            // Parsed with the current culture, so a missing or non-numeric resource throws here.
            return int.Parse(result);
        }
    }

    /// <summary>
    /// An extension to resolve static Double Ressources with Localization.
    /// Doesn't support PropertyChange on LanguageChange.
    /// </summary>
    [MarkupExtensionReturnType(typeof(double))]
    public class DLoc : MarkupExtension {
        public static event EventHandler<DLoc> DLocCreated;

        protected DLoc() {
            DLocCreated?.Invoke(this, this);
        }

        /// <summary>
        /// The default is taken as an int, so fractional defaults are not possible.
        /// </summary>
        public DLoc(string resourceKey, int defaultValue) : this() {
            ResourceKey = resourceKey;
            DefaultValue = defaultValue;
        }

        public DLoc(string resourceKey) : this() {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; set; }
        private double DefaultValue { get; }

        public double GetDefaultValue() {
            return DefaultValue;
        }

        public sealed override object ProvideValue(IServiceProvider serviceProvider) {
            if (string.IsNullOrEmpty(ResourceKey)) {
                throw new InvalidOperationException("The ResourceKey property cannot be null or empty");
            }

            string result = LocalizationProvider.Instance.GetValue(ResourceKey, DefaultValue.ToString());
            if (result == null) {
                result = DefaultValue.ToString();
            }

            // Culture-sensitive parse: under a comma-decimal culture, "1.5" parses as 15, and
            // invalid text throws.
            return double.Parse(result);
        }
    }
}
