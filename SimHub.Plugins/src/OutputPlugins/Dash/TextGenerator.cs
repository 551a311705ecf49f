using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.NCalcTemplating;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    /// <summary>
    /// Builds a module's text from its parts, with the game data as the manager holds it.
    /// </summary>
    public static class TextGenerator
    {
        /// <summary>
        /// Parts are appended in order; a mode not listed here adds nothing.
        /// </summary>
        public static string GetText(PluginManager pluginManager, IEnumerable<ScreenModulePart> parts, NCalcTemplateParser engine)
        {
            var text = new StringBuilder();
            foreach (var part in parts)
            {
                switch (part.Mode)
                {
                    case ScreenPartMode.Text:
                        text.Append(part.Value);
                        break;
                    case ScreenPartMode.LineReturn:
                        text.Append('\n');
                        break;
                    case ScreenPartMode.Expression:
                        // Expression parts read the manager's property directly, not through the
                        // engine's context variables.
                        text.Append(Format(pluginManager.GetPropertyValue(part.Value), part.Format));
                        break;
                    case ScreenPartMode.Formula:
                        // A new value is made each call, so the formula is parsed every time; a
                        // failing formula throws out of GetText.
                        text.Append(Format(engine.ParseValue(new ExpressionValue { Expression = part.Value }), part.Format));
                        break;
                }
            }
            return text.ToString();
        }

        private static string Format(object value, string format)
        {
            // The format applies only to formattable values: 3.14159 with "0.0" gives "3.1"; null
            // gives an empty string.
            if (value is IFormattable formattable && !string.IsNullOrEmpty(format))
                return formattable.ToString(format, CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
