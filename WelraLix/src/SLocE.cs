/*
 * Uses the single DefaultText as both the lookup key and the fallback, so {SLocE Cancel} returns
 * the translation stored under "Cancel", or "Cancel" itself. The static GetValue matches
 * SLoc.GetValue and returns the key when neither a translation nor a default exists.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace WelraLix
{
    [MarkupExtensionReturnType(typeof(string))]
    public class SLocE : MarkupExtension
    {
        public static event EventHandler<SLocE> SLocECreated;

        protected SLocE()
        {
            // Every public construction passes through here, so the event is raised before
            // DefaultText is assigned.
            SLocECreated?.Invoke(this, this);
        }

        public SLocE(string defaultText) : this()
        {
            DefaultText     = defaultText;
        }

        [ConstructorArgument("defaultText")]
        public string DefaultText
        {
            get;
            set;
        }

        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(DefaultText))
            {
                throw new InvalidOperationException("The DefaultText property cannot be null or empty");
            }

            // The text is used literally, without SLoc's unescaping, both as the key and as the
            // fallback.
            var value =  LocalizationProvider.Instance.GetValue(DefaultText, DefaultText, true) ?? DefaultText;

            return value;
        }

        public static string GetValue(string resourceKey, string defaultText = null)
        {
            if (string.IsNullOrEmpty(resourceKey))
            {
                throw new InvalidOperationException("The ResourceKey property cannot be null or empty");
            }
            return LocalizationProvider.Instance.GetValue(resourceKey, defaultText, true) ?? defaultText ?? resourceKey;
        }

    }
}
