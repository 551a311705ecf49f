/*
 * Supplies an int to XAML by looking up ResourceKey through LocalizationProvider.Instance and
 * parsing the text, falling back to DefaultValue.
 */
using System;
using System.Windows.Markup;

namespace WelraLix
{
    [MarkupExtensionReturnType(typeof(int))]
    public class ILoc : MarkupExtension
    {
        public static event EventHandler<ILoc> ILocCreated;

        protected ILoc()
        {
            // Handlers run before the chaining constructor assigns ResourceKey or DefaultValue.
            ILocCreated?.Invoke(this, this);
        }

        public ILoc(string resourceKey, int defaultValue) : this()
        {
            ResourceKey     = resourceKey;
            DefaultValue    = defaultValue;
        }

        public ILoc(string resourceKey) : this()
        {
            ResourceKey     = resourceKey;
        }

        public string ResourceKey { get; set; }

        /// <summary>
        /// Stays 0 when only the key is given, so a missing key then yields 0.
        /// </summary>
        int DefaultValue { get; }

        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(ResourceKey))
            {
                throw new InvalidOperationException("The ResourceKey property cannot be null or empty");
            }

            var value = LocalizationProvider.Instance.GetValue(ResourceKey, DefaultValue.ToString(), true) ?? DefaultValue.ToString();
            // A translation that is not an integer, such as "1.5", makes int.Parse throw
            // FormatException.
            return int.Parse(value);
        }
    }
}
