/*
 * Returns DefaultText to XAML unchanged, with no lookup; ConstructorArgument links the property to
 * the constructor parameter so XAML serialization can write it back positionally.
 */
using System;
using System.Windows.Markup;

namespace WelraLix
{
    [MarkupExtensionReturnType(typeof(string))]
    public class NoLoc : MarkupExtension
    {
        public NoLoc(string defaultText)
        {
            DefaultText = defaultText;
        }

        [ConstructorArgument("defaultText")]
        public string DefaultText { get; set; }

        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {
            return DefaultText;
        }
    }
}
