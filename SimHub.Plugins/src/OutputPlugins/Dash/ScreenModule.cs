using System.Collections.ObjectModel;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    /// <summary>
    /// One seven-segment module of a screen: the parts its text is made of, and the text shown when the
    /// screen comes up.
    /// </summary>
    public class ScreenModule
    {
        public ObservableCollection<ScreenModulePart> ModuleParts { get; set; } = new ObservableCollection<ScreenModulePart>();

        public ScreenItem Announce { get; set; } = new ScreenItem();
    }

    /// <summary>
    /// A piece of a module's text: plain text, a property's value, a line return or a formula.
    /// </summary>
    public class ScreenModulePart
    {
        public ScreenPartMode Mode { get; set; }

        /// <summary>
        /// The text (Text), the property name (Expression) or the formula (Formula).
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// .NET format of an Expression or Formula value, e.g. "0.0".
        /// </summary>
        public string Format { get; set; }
    }
}
