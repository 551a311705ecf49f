/*
 * Supplies a localized string to XAML from ResourceKey, falling back to DefaultText, which is kept
 * in escaped form and decoded before use. The static GetValue offers the same lookup to code and
 * returns the key itself when nothing else is found. Every constructor raises SLocCreated with the
 * new instance.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace WelraLix
{
    [MarkupExtensionReturnType(typeof(string))]
    public class SLoc : MarkupExtension
    {
        public static event EventHandler<SLoc> SLocCreated;

        /// <summary>
        /// This constructor is public, unlike in the other extensions, so XAML can set ResourceKey
        /// and DefaultText by name; handlers run before either is set.
        /// </summary>
        public SLoc()
        {
            SLocCreated?.Invoke(this, this);
        }

        public SLoc(string resourceKey, string defaultText) : this()
        {
            ResourceKey     = resourceKey;
            DefaultText     = defaultText;
        }

        public SLoc(string resourceKey) : this()
        {
            ResourceKey     = resourceKey;
        }

        [ConstructorArgument("resourceKey")]
        public string ResourceKey
        {
            get;
            set;
        }

        [ConstructorArgument("defaultText")]
        public string DefaultText
        {
            get;
            set;
        }

        public string GetUnscapedDefaultText()
        {
            // Reverses GetEscapedText. "&amp;" is decoded last, so "&amp;quot;" yields the literal
            // "&quot;" rather than a quote.
            return DefaultText?.Replace("&quot;", "\"")?.Replace("[apos]", "\'").Replace("&amp;", "&");
        }

        /// <summary>
        /// "&amp;" is encoded first so the entities added next are not encoded again; for example,
        /// Say "hi" &amp; it's becomes Say &amp;quot;hi&amp;quot; &amp;amp; it[apos]s.
        /// </summary>
        public static string GetEscapedText(string text)
        {
            if (text == null)
            {
                return null;
            }
            return text.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("\'", "[apos]");
        }

        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(ResourceKey))
            {
                throw new InvalidOperationException("The ResourceKey property cannot be null or empty");
            }

            // A null DefaultText makes this null when the key has no translation.
            var value =  LocalizationProvider.Instance.GetValue(ResourceKey, GetUnscapedDefaultText(), true) ?? GetUnscapedDefaultText();
            return value;
        }

        public static string GetValue(string resourceKey, string defaultText = null)
        {
            if (string.IsNullOrEmpty(resourceKey))
            {
                throw new InvalidOperationException("The ResourceKey property cannot be null or empty");
            }
            // Example: with no translation and no default, GetValue("Missing") returns "Missing".
            return LocalizationProvider.Instance.GetValue(resourceKey, defaultText, true) ?? defaultText ?? resourceKey;
        }
    }
}
