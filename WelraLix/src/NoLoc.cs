/*
 * XAML markup extension that returns its DefaultText unchanged, marking text that needs no
 * translation.
 */
using System;
using System.Windows.Markup;

namespace WelraLix {
    [MarkupExtensionReturnType(typeof(string))]
    public class NoLoc : MarkupExtension {
        public NoLoc(string defaultText) {
            this.DefaultText = defaultText;
        }
        /// <summary>
        /// Lets XAML serialization write the property back as the positional constructor argument.
        /// </summary>
        [ConstructorArgument("defaultText")]
        public string DefaultText { get; set; }

        public sealed override object ProvideValue(IServiceProvider serviceProvider) {

            return DefaultText;
        }
    }

}
