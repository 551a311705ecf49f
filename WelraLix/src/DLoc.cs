/*
 * Supplies a double to XAML by looking up ResourceKey through the shared LocalizationProvider and
 * parsing the returned text, with DefaultValue as the fallback when no translation exists.
 */
using System;
using System.Windows.Markup;

namespace WelraLix
{
    [MarkupExtensionReturnType(typeof(double))]
    public class DLoc : MarkupExtension
    {
        public static event EventHandler<DLoc> DLocCreated;

        protected DLoc()
        {
            // Both public constructors chain here, so handlers run before ResourceKey or
            // DefaultValue is assigned and see an unset instance.
            DLocCreated?.Invoke(this, this);
        }

        public DLoc(string resourceKey, int defaultValue) : this()
        {
            ResourceKey     = resourceKey;
            DefaultValue    = defaultValue;
        }

        public DLoc(string resourceKey) : this()
        {
            ResourceKey     = resourceKey;
        }

        public string ResourceKey { get; set; }

        double DefaultValue { get; }

        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(ResourceKey))
            {
                throw new InvalidOperationException("The ResourceKey property cannot be null or empty");
            }

            var value = LocalizationProvider.Instance.GetValue(ResourceKey, DefaultValue.ToString(), true) ?? DefaultValue.ToString();
            // Parsing uses the current culture, as does DefaultValue.ToString(), and a translation
            // that is not a number throws FormatException.
            return double.Parse(value);
        }
    }
}
